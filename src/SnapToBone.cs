/*
 * In LateUpdate, after animation has run, places this object at the animator's chosen bone plus a
 * world-space offset.
 */
using UnityEngine;

public class SnapToBone : MonoBehaviour
{
    public Animator animator;
    public HumanBodyBones bone = HumanBodyBones.Head;
    public Vector3 offset;
    private void LateUpdate()
    {
        if (!animator)
        {
            return;
        }
        transform.position = animator.GetBoneTransform(bone).position + offset;
    }
}
