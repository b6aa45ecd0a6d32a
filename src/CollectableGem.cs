/*
 * Spins the gem and bobs it in place. When collected, it fires OnCollect, adds one to the shared
 * counter, and destroys itself.
 */
using UnityEngine;
using UnityEngine.Events;
using SUPERCharacter;

[RequireComponent(typeof(Collider))]
public class CollectableGem : MonoBehaviour, ICollectable
{
    public UnityEvent OnCollect;
    Vector3 startPos;
    private void Start()
    {
        startPos = transform.position;
    }
    private void Update()
    {
        transform.eulerAngles += Vector3.up * Time.deltaTime * 30f;
        // Bob height is 0.1 times sin(π·t) around the start point, so one up-and-down cycle takes
        // 2 seconds.
        transform.position = startPos + Vector3.up * Mathf.Sin(Mathf.PI * Time.time) * 0.1f;
    }
    public void Collect()
    {
        OnCollect.Invoke();
        CollectableCounter.instance.AddToCount();
        DestroySelf();
    }

    public void DestroySelf()
    {
        Destroy(gameObject);
    }
}
