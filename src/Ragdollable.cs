/*
 * Switches a character from animation to physics. OnRagdoll disables the navigation agent and the
 * animator and makes every listed rigidbody dynamic. It then schedules the agent's object for
 * destruction after ten seconds and notifies OnRagdollAction subscribers. The animator's enabled
 * flag acts as the guard, so calls after the first do nothing.
 */
using System;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.AI;

public class Ragdollable : MonoBehaviour
{
    public Animator animator;
    public Rigidbody[] rigidbodies;
    public NavMeshAgent navMeshAgent;
    public Action OnRagdollAction;
    
    
    private void OnValidate()
    {
        animator = GetComponent<Animator>();
    }

    private void Start()
    {
        navMeshAgent = GetComponentInParent<NavMeshAgent>();
    }

    private void OnDestroy()
    {
        // Clears the interact prompt only if the interactable above this object is the one the
        // player currently targets, so another object's prompt is not blanked.
        if (SUPERCharacterAIO.instance && UIManager.instance && GetComponentInParent<IInteractable>() != null && SUPERCharacterAIO.instance.currentInteractable == GetComponentInParent<IInteractable>())
        {
            UIManager.instance.interactText.text = "";
        }
    }

    public void OnRagdoll()
    {
        if (!animator.enabled) return;
        navMeshAgent.enabled = false;
        animator.enabled = false;
        foreach (var r in rigidbodies)
        {
            r.isKinematic = false;
        }
        
        // This destroys the whole object found by GetComponentInParent in Start, not just this
        // component.
        Destroy(navMeshAgent.gameObject, 10);

        if (OnRagdollAction != null)
        {
            OnRagdollAction.Invoke();
        }
    }
}
