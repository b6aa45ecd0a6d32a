/*
 * Drives a wheel-collider car along waypoint chains: the children of enterTransform while
 * Entering, Idle on the last one, then the children of exitTransform after Exit, where it is
 * destroyed at the end. FixedUpdate calls CheckTarget to pick motor, brake and target steering,
 * then eases steering and applies all three to the axles and wheel meshes. Front trigger colliders
 * report an obstacle; the car brakes, and after 5 s it reverses and steers by the obstacle's side.
 * A car that cannot move for 30 s is destroyed. Subclasses can override the virtual hooks.
 */
using System.Collections.Generic;
using UnityEngine;
using GleyTrafficSystem;

public class Car : MonoBehaviour
{
    [System.Serializable]
    public enum CarStatus
    {
        Entering,
        Idle,
        Exiting
    }

    /// <summary>
    /// Applies the configured center of mass and initialises the lights. A child named Lights is
    /// shown only at night.
    /// </summary>
    public virtual void Start()
    {
        this.rb = GetComponent<Rigidbody>();
        this.rb.centerOfMass = this.centerOfMass.localPosition;
        this.lightsComponent = gameObject.GetComponent<VehicleLightsComponent>();
        this.lightsComponent.Initialize();

        if (transform.Find("Lights"))
        {
            transform.Find("Lights").gameObject.SetActive(EnviroSkyMgr.instance.IsNight());
        }
    }
    

    /// <summary>
    /// Keeps the first non-trigger collider not on the excluded layers as the obstacle; others are
    /// ignored until it leaves.
    /// </summary>
    public virtual void OnTriggerEnter(Collider col)
    {
        if (this.obstacle == null && !col.isTrigger && col.gameObject.layer != 8 &&
            col.gameObject.layer != 10 && col.gameObject.layer != 19 && col.gameObject.layer != 27 &&
            col.gameObject.layer != 23)
        {
            this.obstacle = col;
        }
    }
    public virtual void OnTriggerExit(Collider col)
    {
        if (this.obstacle == col)
        {
            this.obstacle = null;
        }
    }


    public virtual void OnEnterComplete()
    {
        
    }


    public virtual void WorstCaseScenario()
    {
    }

    /// <summary>
    /// Copies the wheel collider's world pose onto its first child mesh; a collider with no child
    /// is skipped.
    /// </summary>
    private void ApplyLocalPositionToVisuals(WheelCollider collider)
    {
        if (collider.transform.childCount == 0)
        {
            return;
        }

        Transform visualWheel = collider.transform.GetChild(0);

        collider.GetWorldPose(out var position, out var rotation);

        visualWheel.transform.position = position;
        visualWheel.transform.rotation = rotation;
    }

    public virtual void FixedUpdate()
    {
        // Without an entry chain the car does nothing.
        if (this.enterTransform == null)
        {
            return;
        }
        this.CheckTarget();
        float lerpSpeed;
        if (this.targetTransform)
        {
            float magnitude = (this.rb.position - this.targetTransform.position).magnitude;

            // Steering eases faster far from the target: 11 above 9 units, 6 above 4, 3 otherwise.
            if (magnitude > 9f)
            {
                lerpSpeed = 11f;
            }
            else if (magnitude > 4f)
            {
                lerpSpeed = 6f;
            }
            else
            {
                lerpSpeed = 3f;
            }
        }
        else
        {
            lerpSpeed = 3f;
        }
        // Steering moves a fraction of the gap each step; for example, with a fixed step of 0.02
        // and speed 11, it covers 0.22 of the remaining gap.
        this.curSteering = Mathf.Lerp(this.curSteering, this.steering, Time.fixedDeltaTime * lerpSpeed);

        foreach (AxleInfo axleInfo in this.axleInfos)
        {
            if (axleInfo.steering)
            {
                axleInfo.leftWheel.steerAngle = this.curSteering;
                axleInfo.rightWheel.steerAngle = this.curSteering;
            }

            // Only motor axles get torque and brakes; steering axles only get the angle.
            if (axleInfo.motor)
            {
                axleInfo.leftWheel.motorTorque = this.motor;
                axleInfo.rightWheel.motorTorque = this.motor;
                if (this.brake)
                {
                    axleInfo.leftWheel.brakeTorque = this.brakeTorque;
                    axleInfo.rightWheel.brakeTorque = this.brakeTorque;
                }
                else
                {
                    axleInfo.leftWheel.brakeTorque = 0;
                    axleInfo.rightWheel.brakeTorque = 0;
                }
            }

            this.ApplyLocalPositionToVisuals(axleInfo.leftWheel);
            this.ApplyLocalPositionToVisuals(axleInfo.rightWheel);
        }
    }

    /// <summary>
    /// Switches to the exit chain at its first child with torque set to 200; CheckTarget does the
    /// rest.
    /// </summary>
    public void Exit()
    {
        maxMotorTorque = 200;
        carStatus = CarStatus.Exiting;
        this.currentPointIndexOnManager = 0;
        this.targetTransform = exitTransform.GetChild(this.currentPointIndexOnManager);
    }
    
    private void CheckTarget()
    {
        // A parked car slower than 1 becomes kinematic, which freezes it; motor and steering are
        // zeroed at the end of this method.
        rb.isKinematic = carStatus == CarStatus.Idle && rb.velocity.magnitude < 1;

        if (this.targetTransform && carStatus != CarStatus.Idle)
        {
            if (!rb.isKinematic)
            {
                // The stuck timer grows while the car is non-kinematic and moving below 0.5. After
                // 30 s the car is destroyed; any faster movement resets it.
                if (rb.velocity.magnitude < 0.5f)
                {
                    cannotMoveTime += Time.deltaTime;

                    if (cannotMoveTime > 30)
                    {
                        Destroy(gameObject);
                    }
                }
                else
                {
                    cannotMoveTime = 0;
                }
            }
            else
            {
                cannotMoveTime = 0;
            }

            var magnitude = (this.rb.position - this.targetTransform.position).magnitude;

            // While an obstacle is present, obstacleTimeLock is held at 1, and it counts down for
            // about 1 s after the obstacle leaves, so braking continues briefly. After 5 s of
            // obstacle time the car reverses at full torque. Steering follows the obstacle's last
            // known local side, with a 0.25 dead zone that keeps the previous angle.
            if (this.obstacle || this.obstacleTimeLock > 0f)
            {
                if (!rb.isKinematic)
                {
                    if (this.obstacle)
                        this.obstacleTimeLock = 1f;
                    else
                        this.obstacleTimeLock -= Time.deltaTime;
                
                    if (this.obstacleTime > 5f)
                    {
                        if (this.obstacle)
                        {
                            this.inverseTransformPoint = transform.InverseTransformPoint(this.obstacle.transform.position);
                        }

                        if (this.inverseTransformPoint.x < -0.25f)
                        {
                            this.steering = -this.maxSteeringAngle;
                        }
                        else if (this.inverseTransformPoint.x > 0.25f)
                        {
                            this.steering = this.maxSteeringAngle;
                        }
                        this.motor = -maxMotorTorque;
                        this.brake = false;
                        return;
                    }
                    
                    this.brake = true;
                    this.obstacleTime += Time.deltaTime;
                    return;
                }
            }

            // More than 4 units from the waypoint, the car drives on. Beyond 10 units the larger
            // front trigger is used, otherwise the smaller one.
            if (magnitude > 4f)
            {
                if (magnitude > 10f)
                {
                    frontTrigger.enabled = true;
                    frontTriggerSmall.enabled = false;
                }
                else
                {
                    frontTrigger.enabled = false;
                    frontTriggerSmall.enabled = true;
                }
                
                // Obstacle time resets only here, while the car drives freely toward a waypoint.
                this.obstacleTime = 0f;
                Vector3 vector = this.targetTransform.position - this.rb.position;
                vector.y = 0f;
                Vector3 forward = transform.forward;
                forward.y = 0f;
                this.angleBetweenVectors = Vector3.Angle(vector.normalized, forward);

                // Beyond requiredAngleToTurn, which defaults to 5, the car steers fully toward the
                // waypoint's side at full torque. For example, an angle of 12 with the target at
                // local x of 3 gives +maxSteeringAngle. Within that angle it drives straight, at
                // half torque while Entering and full torque while Exiting.
                if (this.angleBetweenVectors > this.requiredAngleToTurn)
                {
                    this.inverseTransformPoint = transform.InverseTransformPoint(this.targetTransform.position);

                    if (this.inverseTransformPoint.x < -0.25f)
                    {
                        this.steering = -this.maxSteeringAngle;
                    }
                    else if (this.inverseTransformPoint.x > 0.25f)
                    {
                        this.steering = this.maxSteeringAngle;
                    }
                    else
                    {
                        this.steering = 0f;
                    }
                    this.motor = maxMotorTorque;
                }
                else
                {
                    this.steering = 0f;
                    this.motor = carStatus == CarStatus.Exiting ? maxMotorTorque : maxMotorTorque / 2f;
                }

                this.brake = false;
                return;
            }
            
            // Within 4 units the car advances to the next waypoint. Passing the last entry child
            // calls OnEnterComplete and parks the car; passing the last exit child destroys it.
            this.motor = 0f;
            this.currentPointIndexOnManager++;
            if (carStatus == CarStatus.Entering)
            {
                if (this.currentPointIndexOnManager >= this.enterTransform.childCount)
                {
                    this.OnEnterComplete();
                    this.carStatus = CarStatus.Idle;
                }
                else
                {
                    this.targetTransform = this.enterTransform.GetChild(this.currentPointIndexOnManager);
                }
            }
            else if (carStatus == CarStatus.Exiting)
            {
                if (currentPointIndexOnManager >= exitTransform.childCount)
                {
                    Destroy(gameObject);
                }
                else
                {
                    this.targetTransform = this.exitTransform.GetChild(this.currentPointIndexOnManager);
                }
            }
        }
        else
        {
            // With no target, or while parked, the car brakes with no motor.
            this.motor = 0f;
            this.brake = true;
        }

        if (this.rb.isKinematic)
        {
            this.motor = 0f;
            this.steering = 0f;
        }
    }

    public List<AxleInfo> axleInfos;
    public Transform centerOfMass;
    private VehicleLightsComponent lightsComponent;
    private bool brake = false;
    private Rigidbody rb;
    public Transform targetTransform;
    public Transform enterTransform;
    public Transform exitTransform;
    public Collider frontTrigger;
    public Collider frontTriggerSmall;
    public float maxMotorTorque;
    public float maxSteeringAngle;
    public float brakeTorque = 1000f;
    /// <summary>
    /// Index into the children of whichever chain is active, reset to 0 by Exit.
    /// </summary>
    private int currentPointIndexOnManager;
    private float obstacleTime;
    private float obstacleTimeLock;
    public float requiredAngleToTurn = 5f;
    public Vector3 inverseTransformPoint;
    public float angleBetweenVectors;
    private float cannotMoveTime;
    public CarStatus carStatus;
    private Collider obstacle;
    private float motor;
    private float steering;
    private float curSteering;
}
