/*
 * Turns the character's head and eyes toward a point 10 units ahead of the main camera.
 */
using UnityEngine;

public class PlayerAnimator : MonoBehaviour
{
    Animator animator = null;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    void OnAnimatorIK(int layerIndex)
    {
        // Only animator layer 1 sets the look target. A clamp weight of 0 leaves the look motion
        // unclamped.
        if (layerIndex == 1)
        {
            animator.SetLookAtPosition(Camera.main.transform.position + Camera.main.transform.forward * 10f);
            animator.SetLookAtWeight(1f, 1f, 1f, 1f, 0f);
        }
    }
}
