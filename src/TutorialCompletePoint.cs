/*
 * Completes the configured tutorial step when the player character enters this trigger while that
 * step is active.
 */
using SUPERCharacter;
using UnityEngine;

public class TutorialCompletePoint : MonoBehaviour
{
    public TutorialType type;

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<SUPERCharacterAIO>() && TutorialManager.instance.IsActive(type))
        {
            TutorialManager.instance.Complete(type);
        }
    }
}
