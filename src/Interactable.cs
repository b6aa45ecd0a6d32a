/*
 * A generic E-key interactable that fires the OnInteract event wired in the inspector. It is
 * usable only while enabled and shows no prompt.
 */
using UnityEngine;
using SUPERCharacter;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class Interactable : MonoBehaviour, IInteractable
{
    public UnityEvent OnInteract;
    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return enabled;
    }

    public void Interact()
    {
        OnInteract.Invoke();
    }

    public void Show()
    {

    }

    public void DestroySelf()
    {
        Destroy(gameObject);
    }
}
