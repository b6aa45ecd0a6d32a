/*
 * OnCollect runs whatever listeners are wired in the inspector; DestroySelf removes the whole
 * GameObject when called.
 */
using UnityEngine;
using UnityEngine.Events;
using SUPERCharacter;

[RequireComponent(typeof(Collider))]
public class Collectable : MonoBehaviour, ICollectable
{
    public UnityEvent OnCollect;
    public virtual void Collect()
    {
        OnCollect.Invoke();
    }

    public void DestroySelf()
    {
        Destroy(gameObject);
    }
}
