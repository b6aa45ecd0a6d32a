/*
 * Drives the animator's look-at IK toward the main camera. The weight fades in while the camera is
 * close or the second layer's state is tagged "Look", and fades out otherwise. The check that
 * skips IK entirely is cached for half a second.
 */
using UnityEngine;

public class LookAt : MonoBehaviour
{
    private Animator animator;
    private float t = 0;

    private StationCustomer stationCustomer;

    float lastAwayCheckTime;
    bool _isAwayFromPlayer;
    /// <summary>
    /// Re-measures at most every 0.5 s. Beyond 20 units OnAnimatorIK returns early and leaves the
    /// weight where it was.
    /// </summary>
    bool IsAwayFromPlayer
    {
        get
        {
            if (Time.time > lastAwayCheckTime + 0.5f)
            {
                lastAwayCheckTime = Time.time;

                float dis = Vector3.Distance(Camera.main.transform.position, transform.position);
                _isAwayFromPlayer = dis > 20f;
            }

            return _isAwayFromPlayer;
        }
    }

    void Awake()
    {
        animator = GetComponent<Animator>();
        stationCustomer = GetComponentInParent<StationCustomer>();
    }

    void OnAnimatorIK()
    {
        if (IsAwayFromPlayer)
        {
            return;
        }

        float dis = Vector3.Distance(Camera.main.transform.position, transform.position);

        bool animatorIsLooking = animator.layerCount > 1 && animator.GetCurrentAnimatorStateInfo(1).IsTag("Look");
        // && binds tighter than ||, so the head turns within 2 units always, and within 5 units
        // only if the base state is not tagged "Disable".
        if ((dis < 2 || dis <= 5 && !animator.GetCurrentAnimatorStateInfo(0).IsTag("Disable")) || (animatorIsLooking))
        {
            // The weight rises from 0 to 1 in 0.8 s and falls back in 2 s; body weight is 0.2 only
            // during a "Look" state.
            t += Time.deltaTime * 1.25f;
            t = Mathf.Clamp(t, 0, 1);

            animator.SetLookAtPosition(Camera.main.transform.position);
            animator.SetLookAtWeight(t, animatorIsLooking ? 0.2f : 0, 0.4f, 1, 0.7f);
        }
        else
        {
            t -= Time.deltaTime * 0.5f;
            t = Mathf.Clamp(t, 0, 1);
            animator.SetLookAtPosition(Camera.main.transform.position);
            animator.SetLookAtWeight(t, animatorIsLooking ? 0.2f : 0, 0.4f, 1, 0.7f);
        }
    }
}
