/*
 * Blends a humanoid's hands onto IK targets, either for carried objects or for a car's steering
 * wheel, during the Animator's IK pass. A single weight t ramps up while a target applies and down
 * otherwise. The whole pass is skipped when the camera is more than 30 units away.
 */
using UnityEngine;

public class HandIK : MonoBehaviour
{
    private Animator animator;
    /// <summary>
    /// Shared blend weight in the range 0–1, changing by one unit per second, so from 0 it reaches
    /// 0.5 after half a second. Because all branches share it, switching targets carries the
    /// current weight over.
    /// </summary>
    private float t = 0f;
    private StationCustomer stationCustomer;

    #region Public References

    // Manuel taşımalarda kullanmak için
    public Transform manualLeftHandIK;
    public Transform manualRightHandIK;

    #endregion

    private float lastAwayCheckTime = 0f;
    private bool _isAwayFromPlayer = false;

    /// <summary>
    /// The distance is measured at most every 0.5 seconds and cached in between.
    /// </summary>
    private bool IsAwayFromPlayer
    {
        get
        {
            if (Time.time > lastAwayCheckTime + 0.5f)
            {
                lastAwayCheckTime = Time.time;

                float distance = Vector3.Distance(Camera.main.transform.position, transform.position);
                _isAwayFromPlayer = (distance > 30);
            }

            return _isAwayFromPlayer;
        }
    }

    #region Unity Functions

    void Awake()
    {
        animator = GetComponent<Animator>();
        stationCustomer = GetComponentInParent<StationCustomer>();
    }

    /// <summary>
    /// Runs only when IK Pass is enabled on the Animator layer. Manual targets take precedence over
    /// the steering wheel. The wheel needs the parent StationCustomer's ikActived and a StationCar
    /// with the wheel and both hand targets; otherwise the weight fades.
    /// </summary>
    private void OnAnimatorIK()
    {
        if (IsAwayFromPlayer)
            return;

        // Either hand may be set on its own, and the other hand is left untouched.
        if (manualLeftHandIK || manualRightHandIK)
        {
            t += Time.deltaTime * 1;
            t = Mathf.Clamp(t, 0, 1f);

            if (manualLeftHandIK)
            {
                animator.SetIKPosition(AvatarIKGoal.LeftHand, manualLeftHandIK.position);
                animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, t);
                animator.SetIKRotation(AvatarIKGoal.LeftHand, manualLeftHandIK.rotation);
                animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, t);
            }

            if (manualRightHandIK)
            {
                animator.SetIKPosition(AvatarIKGoal.RightHand, manualRightHandIK.position);
                animator.SetIKPositionWeight(AvatarIKGoal.RightHand, t);
                animator.SetIKRotation(AvatarIKGoal.RightHand, manualRightHandIK.rotation);
                animator.SetIKRotationWeight(AvatarIKGoal.RightHand, t);
            }
        }
        else if (stationCustomer && stationCustomer.ikActived)
        {
            StationCar stationCar = stationCustomer.GetComponentInParent<StationCar>();

            if (stationCar && stationCar.steeringWheel && stationCar.steeringWheelLeftIK && stationCar.steeringWheelRightIK)
            {
                t += Time.deltaTime * 1;
                t = Mathf.Clamp(t, 0, 1f);

                animator.SetIKPosition(AvatarIKGoal.LeftHand, stationCar.steeringWheelLeftIK.position);
                animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, t);
                animator.SetIKRotation(AvatarIKGoal.LeftHand, stationCar.steeringWheelLeftIK.rotation);
                animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, t);

                animator.SetIKPosition(AvatarIKGoal.RightHand, stationCar.steeringWheelRightIK.position);
                animator.SetIKPositionWeight(AvatarIKGoal.RightHand, t);
                animator.SetIKRotation(AvatarIKGoal.RightHand, stationCar.steeringWheelRightIK.rotation);
                animator.SetIKRotationWeight(AvatarIKGoal.RightHand, t);
            }
        }
        else
        {
            t -= Time.deltaTime * 1;
            t = Mathf.Clamp(t, 0, 1f);

            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, t);
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, t);
        }
    }

    #endregion
}
