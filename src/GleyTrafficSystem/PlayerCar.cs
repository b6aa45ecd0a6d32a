/*
 * Lets the player drive a car through the IInteractable calls InteractKey, Usable, Show and
 * Interact. OnEnter adds a UIInput component, points CameraFollow at this car, switches off the
 * first-person camera and controller, and starts the engine sound and dashboard. OnExit reverses
 * this and places the player beside the car. While isUsing is set, FixedUpdate turns input into
 * torque, steering and braking on the wheel colliders of every AxleInfo, burns fuel, scores drifts
 * and drives the sounds. Update handles leaving the car, roll recovery, lights and blinkers. Both
 * stay idle while the car is not in use.
 */
using System.Collections.Generic;
using Group3d.Notifications;

using UnityEngine;
using UnityEngine.Localization.Settings;

using SUPERCharacter; 
using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;

namespace GleyTrafficSystem
{
    using Notifications = Group3d.Notifications.Notifications;

    public class PlayerCar : MonoBehaviour, IInteractable
    {
        public List<AxleInfo> axleInfos;
        public Transform centerOfMass;
        public float maxMotorTorque;
        public float maxSteeringAngle;
        public float topSpeed = 60f;
        public float brakeTorque = 1000f;
        /// <summary>
        /// Fuel drains by 0.1 per second while throttle input is held. Interact refills it to
        /// fuelCapacity from a held fuel can, but only once it is at or below 50.
        /// </summary>
        public float fuel = 100f;
        public float fuelCapacity = 100f;

        public GameObject driverVisual;

        VehicleLightsComponent lightsComponent;

        bool mainLights;
        bool brake;
        bool reverse;
        bool blinkLeft;
        bool blinkRight;
        /// <summary>
        /// A clock summed from deltaTime only while the car is driven, passed to the lights so
        /// blinking advances only then.
        /// </summary>
        float realtimeSinceStartup;

        public Rigidbody rb;

        public GameObject lightObject;

        EngineSoundComponent engineSound;
        public AudioSource brakeAudio;
        public AudioSource skidAudio;


        private int driftMultiplier = 1;
        /// <summary>
        /// Grace period in seconds: a drift combo survives this long without sideways slip before
        /// its score and multiplier reset.
        /// </summary>
        private float driftResetTimer = 0.5f;
        UIInput inputScript;
        public float fSpeed = 0.5f;
        /// <summary>
        /// Gates Update and FixedUpdate. It is set by OnEnter and cleared by OnExit.
        /// </summary>
        bool isUsing = false;

        /// <summary>
        /// Both entering and exiting stamp this. Usable and the E check in Update wait 0.5 s after
        /// it, so one E press cannot both enter and leave the car.
        /// </summary>
        float enterTime = 0f;

        float lastCrashSoundTime = 0f;

        void Start()
        {
            // The marker's localPosition is used directly as the rigidbody's local centre of mass,
            // so the marker is expected to sit directly under the car.
            GetComponent<Rigidbody>().centerOfMass = centerOfMass.localPosition;

            lightsComponent = gameObject.GetComponent<VehicleLightsComponent>();
            // A VehicleLightsComponent is required on this object; Update calls it every frame
            // while the car is driven.
            lightsComponent.Initialize();

            rb = GetComponent<Rigidbody>();

            engineSound = GetComponent<EngineSoundComponent>();

            if (engineSound)
            {
                engineSound.Initialize();
            }

            if (lightObject)
            {
                lightObject.SetActive(false);
            }
        }


        float throttle = 0f;
        float sf = 0f;
        /// <summary>
        /// Rate-limits the out-of-gas notification to once every 10 s of fixed time.
        /// </summary>
        float lastNotifyTime = 0f;

        public KeyCode InteractKey()
        {
            return KeyCode.E;
        }

        public void OnEnter()
        {
            // The added UIInput is kept so OnExit can destroy it, and the fixed and per-frame
            // updates read all driving input from it.
            inputScript = gameObject.AddComponent<UIInput>().Initializ();
            CameraFollow.instance.target = transform;
            // If no child named "FPS" exists, fpsTarget is null and CameraFollow stays in chase
            // view even when V is toggled.
            CameraFollow.instance.fpsTarget = transform.Find("FPS");
            CameraFollow.instance.enabled = true;
            // The MainCamera tag makes Camera.main resolve to the car camera while driving.
            CameraFollow.instance.carCamera.tag = "MainCamera";

            Demo_FirstPersonCamera.instance.enabled = false;
            Demo_FirstPersonController.instance.enabled = false;
            // The controller is off so the player body can be moved along with the car each
            // physics step without its own collision movement interfering.
            Demo_FirstPersonController.instance.GetComponent<CharacterController>().enabled = false;

            driverVisual.SetActive(true);

            enterTime = Time.time;
            isUsing = true;

            SoundManager.instance.PlaySound(SoundManager.SoundType.StartEngine, 1f);
            if (engineSound)
            {
                engineSound.Play(1f);
            }

            //disable object in the player hand
            PlayerEquipment.instance.OnDeselect(false);

            //disable object in the player hand
            if(Pickable.current)
            {
                Pickable.current.OnThrow(0f, false);
            }

            UIManager.instance.vehicleDashboardUI.Initialize(this);
        }

        public void OnExit()
        {
            Destroy(inputScript);

            enterTime = Time.time;

            CameraFollow.instance.target = null;
            CameraFollow.instance.enabled = false;
            Demo_FirstPersonCamera.instance.enabled = true;
            Demo_FirstPersonController.instance.enabled = true;

            // The preferred exit point is 2 m to the car's left and 2 m up. If a 0.9 m sphere
            // there touches any non-trigger collider, the player is placed 2 m straight above the
            // car instead.
            Vector3 exitPoint = -transform.right * 2f + Vector3.up * 2f;

            if (Physics.CheckSphere(transform.position + exitPoint, 0.9f, -1, QueryTriggerInteraction.Ignore))
            {
                exitPoint = Vector3.up * 2f;
            }

            SUPERCharacterAIO.instance.transform.position = transform.position + exitPoint;
            // The controller is switched back on only after the player has been moved to the exit
            // point.
            Demo_FirstPersonController.instance.GetComponent<CharacterController>().enabled = true;
            driverVisual.SetActive(false);

            isUsing = false;

            // Steering and drive torque are zeroed, since FixedUpdate stops writing them once
            // isUsing is false.
            foreach (AxleInfo axleInfo in axleInfos)
            {
                axleInfo.leftWheel.steerAngle = 0f;
                axleInfo.rightWheel.steerAngle = 0f;
                axleInfo.leftWheel.motorTorque = 0f;
                axleInfo.rightWheel.motorTorque = 0f;

            }
            if (engineSound)
            {
                engineSound.Stop();
            }


            if (brakeAudio)
            {
                brakeAudio.Stop();
            }

            if (skidAudio)
            {
                skidAudio.Stop();
            }

            if (lightObject)
            {
                lightObject.SetActive(false);
            }

            UIManager.instance.vehicleDashboardUI.gameObject.SetActive(false);
        }

        public bool Usable()
        {
            // Entry needs the component enabled, a CarStatus marked as owned by the player, and
            // 0.5 s passed since the last enter or exit.
            return this.enabled && GetComponent<CarStatus>().ownedByPlayer && Time.time > enterTime + 0.5f;
        }

        public void Interact()
        {
            // The refuel branch wins whenever fuel is at or below 50 and a FuelCan is held. Any
            // non-zero can amount fills the tank completely and empties the can. With an empty can
            // nothing happens, so the car cannot be entered in that state.
            if (fuel <= 50f && Pickable.current && Pickable.current.GetComponent<FuelCan>())
            {
                if (Pickable.current.GetComponent<FuelCan>().amount > 0f)
                {
                    fuel = fuelCapacity;
                    Pickable.current.GetComponent<FuelCan>().amount = 0f;
                }
            }
            else if (!CarStatus.OnSellCarsByPlayer.Contains(GetComponent<CarStatus>()) && TutorialManager.instance.IsCompleted(TutorialType.CompleteSellVehicle))
                    OnEnter();
        }

        public void Show()
        {
            // These branches mirror Interact's checks in the same order, so the prompt shown
            // matches what pressing the key would do.
            if (fuel <= 50f && Pickable.current && Pickable.current.GetComponent<FuelCan>())
            {
                if (Pickable.current.GetComponent<FuelCan>().amount > 0f)
                {
                    UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Fill"), InteractKey().ToString());
                }
                else
                {
                    UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Fuel Can Empty");
                }
            }
            else if (CarStatus.OnSellCarsByPlayer.Contains(GetComponent<CarStatus>()))
            {
                UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Is on sale");
            }
            else if (!TutorialManager.instance.IsCompleted(TutorialType.CompleteSellVehicle))
            {
                UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Complete Tutorial First");
            }
            else
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press To Enter"), InteractKey().ToString());

            // Each Show restarts a 0.1 s timer, so the prompt clears about 0.1 s after the last
            // Show call.
            if (IsInvoking("Hide")) CancelInvoke("Hide");
            Invoke("Hide", 0.1f);
        }

        void Hide()
        {
            UIManager.instance.interactText.text = "";
        }

        // finds the corresponding visual wheel
        // correctly applies the transform
        public void ApplyLocalPositionToVisuals(WheelCollider collider)
        {
            // The visible wheel is expected as the first child of its collider. A collider with no
            // children is left without a visual.
            if (collider.transform.childCount == 0)
            {
                return;
            }

            Transform visualWheel = collider.transform.GetChild(0);

            Vector3 position;
            Quaternion rotation;
            collider.GetWorldPose(out position, out rotation);

            visualWheel.transform.position = position;
            visualWheel.transform.rotation = rotation;
        }

        private void OnCollisionEnter(Collision collision)
        {
            // A crash needs an impact speed above 5 m/s and at least 2 s since the last one. The
            // 75 penalty bill for hitting a StationCar shares that cooldown.
            if (collision.relativeVelocity.magnitude > 5f && Time.time > lastCrashSoundTime + 2f)
            {
                lastCrashSoundTime = Time.time;

                SoundManager.instance.PlaySound(SoundManager.SoundType.Crash, 0.4f);

                if (collision.collider.GetComponentInParent<StationCar>())
                {
                    BillsManager.instance.OnBill(BillsManager.BillType.Penalty, 75f);
                }
            }
        }

        public void FixedUpdate()
        {
            if (!isUsing)
                return;

            float motor = 0f;
            float steering = 0f;
            bool brakeInput = true;

            if (isUsing)
            {
                if (inputScript.GetVerticalInput() != 0f)
                {
                    // The throttle moves with the input at fSpeed per second and stays
                    // within -1..1; with fSpeed 0.5, full input takes 2 s to go from 0 to full
                    // throttle. sf moves at a fifth of that rate.
                    throttle += inputScript.GetVerticalInput() * Time.fixedDeltaTime * fSpeed;
                    throttle = Mathf.Clamp(throttle, -1, 1);

                    sf += inputScript.GetVerticalInput() * Time.fixedDeltaTime * fSpeed * 0.2f;
                    sf = Mathf.Clamp(sf, -1, 1);

                    fuel -= Time.fixedDeltaTime * 0.1f;

                    if (fuel < 0f)
                    {
                        fuel = 0f;

                        if (Time.fixedTime > lastNotifyTime + 10f)
                        {
                            lastNotifyTime = Time.fixedTime;
                            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You ran out of gas"));
                        }
                    }
                }
                else
                {
                    // With no input, throttle eases toward 0 by a fraction of fSpeed × 5 × dt per
                    // step; with 0.5 and 0.02 s, that is 5% of the remaining value.
                    throttle = Mathf.Lerp(throttle, 0, Time.fixedDeltaTime * fSpeed * 5f);
                    sf = Mathf.Lerp(sf, 0, Time.fixedDeltaTime * fSpeed * 10f);
                }

                motor = maxMotorTorque * throttle;
                // Steering follows the input directly, with no smoothing, scaled to
                // maxSteeringAngle.
                steering = maxSteeringAngle * inputScript.GetHorizontalInput();
                brakeInput = inputScript.GetBrakeInput();

                // The player character rides 1 m above the car's pivot, so it is already at the
                // car when OnExit computes the exit point.
                SUPERCharacterAIO.instance.transform.position = transform.position + Vector3.up;
            }

            // The 0.1 offset means reverse is flagged only below −0.1 m/s local forward speed, so
            // a car standing still counts as moving forward.
            float forwardSpeed = (transform.InverseTransformDirection(rb.velocity).z) + 0.1f;
            reverse = false;
            brake = false;

            if (forwardSpeed < 0)
            {
                reverse = true;
            } 

            if (brakeInput)
            {
                brake = true;
            }

            // Velocity × 3.6 converts m/s to km/h, so topSpeed is in km/h. With no fuel, above top
            // speed or while braking, torque is cut and throttle restarts from 0.
            if(fuel <= 0f || (( (rb.velocity.magnitude * 3.6f > topSpeed) || brake)))
            {
                motor = 0f;
                throttle = 0f;
                sf = 0f;
            }

            bool isDrifting = false;
            // rpm ends as the highest grounded left-wheel rpm among motor axles. Starting at 0
            // means reverse spin never registers.
            rpm = 0f;

            foreach (AxleInfo axleInfo in axleInfos)
            {
                if (axleInfo.steering)
                {
                    axleInfo.leftWheel.steerAngle = steering;
                    axleInfo.rightWheel.steerAngle = steering;
                }
                if (axleInfo.motor)
                {
                    axleInfo.leftWheel.motorTorque = motor;
                    axleInfo.rightWheel.motorTorque = motor;

                    if (axleInfo.leftWheel.rpm > rpm)
                    {
                        if(axleInfo.leftWheel.isGrounded)
                        rpm = axleInfo.leftWheel.rpm;
                    }

                    WheelHit hit;

                    // Drifting is judged on each motor axle's left wheel: above 12 m/s with
                    // sideways slip beyond 0.25. Drifting runs once per qualifying axle each step,
                    // so two drifting motor axles score twice as fast.
                    if (axleInfo.leftWheel.GetGroundHit(out hit))
                    {
                        if (rb.velocity.magnitude > 12f && Mathf.Abs(hit.sidewaysSlip) > 0.25f)
                        {
                            driftResetTimer = 0.5f;
                            isDrifting = true;
                            if (skidAudio)
                            {
                                skidAudio.volume = Mathf.Abs(hit.sidewaysSlip);
                            }
                            Drifting();

                        }
                        else
                        {
                            // Once the 0.5 s grace has run out without slip, the combo resets to
                            // x1 and the dashboard texts clear. While airborne the timer only
                            // counts down, so the reset waits for the next grounded step.
                            if (driftResetTimer > 0f)
                            {
                                driftResetTimer -= Time.fixedDeltaTime * 1f;
                            }
                            else
                            {
                                driftResetTimer = 0.5f;
                                driftMultiplier = 1;
                                driftTimer = 0f;
                                driftScore = 0f;

                                UIManager.instance.vehicleDashboardUI.driftScoreText.text = "";
                                UIManager.instance.vehicleDashboardUI.driftMultiplierText.text = "";
                            }
                        }
                    }
                    else
                    {
                        if (driftResetTimer > 0f)
                        {
                            driftResetTimer -= Time.fixedDeltaTime * 1f;
                        }
                    }
                }

                // Brake torque goes to every axle, not only motor or steering ones.
                if (brakeInput)
                {
                    axleInfo.leftWheel.brakeTorque = brakeTorque;
                    axleInfo.rightWheel.brakeTorque = brakeTorque;
                }
                else
                {
                    axleInfo.leftWheel.brakeTorque = 0f;
                    axleInfo.rightWheel.brakeTorque = 0f;
                }

                ApplyLocalPositionToVisuals(axleInfo.leftWheel);
                ApplyLocalPositionToVisuals(axleInfo.rightWheel);
            }

            if (isUsing)
            {
                //play skid sound
                if ((isDrifting && rpm > maxMotorTorque * 0.4f) || (brake && rpm > maxMotorTorque * 0.1f))
                {
                    if (skidAudio && !skidAudio.isPlaying)
                    {
                        skidAudio.Play();
                    }
                }
                else
                {
                    if (skidAudio && skidAudio.isPlaying)
                    {
                        skidAudio.Stop();
                    }
                }
                //play brake sound
                if(brake && rpm > maxMotorTorque * 0.05f)
                {
                    if(brakeAudio && !brakeAudio.isPlaying)
                    {
                        brakeAudio.Play();
                    }
                }
                else
                {
                    if (brakeAudio && brakeAudio.isPlaying)
                    {
                        brakeAudio.Stop();
                    }
                }

                if(engineSound)
                {
                    engineSound.UpdateEngineSound(rpm, maxMotorTorque, 1f);
                }
            }
        }

        float driftTimer = 0f;
        float driftScore = 0f;

        /// <summary>
        /// The score grows by the multiplier per second of drifting. The multiplier rises once
        /// driftTimer passes 3 × multiplier seconds. For example, 3 s at x1 scores 3, then 6 s at
        /// x2 adds 12, for 15 before x3.
        /// </summary>
        void Drifting()
        {
            driftTimer += Time.fixedDeltaTime * 1f;
            driftScore += Time.fixedDeltaTime * driftMultiplier;

            UIManager.instance.vehicleDashboardUI.driftScoreText.text = driftScore.ToString("F1");
            UIManager.instance.vehicleDashboardUI.driftMultiplierText.text = "x" + driftMultiplier.ToString();

            if (driftTimer > 3f * driftMultiplier)
            {
                driftTimer = 0f;
                driftMultiplier++;
            }
        }

        void Update()
        {
            if (!isUsing)
                return;

            // The player character is turned with the car every frame, matching FixedUpdate
            // keeping it positioned above the car.
            SUPERCharacterAIO.instance.transform.rotation = transform.rotation;

            // Objects in disableWhenFPS are hidden in first-person view and shown in chase view,
            // set every frame from CameraFollow's flag.
            if (CameraFollow.instance.fps)
            {
                foreach (GameObject g in disableWhenFPS)
                {
                    g.SetActive(false);
                }
            }
            else
            {
                foreach (GameObject g in disableWhenFPS)
                {
                    g.SetActive(true);
                }
            }

            if (Time.time < enterTime + 0.5f)
                return;

            // E is also InteractKey. The 0.5 s wait above keeps the entering press from exiting at
            // once.
            if (Input.GetKeyDown(KeyCode.E))
            {
                OnExit();
            }

            if (Input.GetKey(KeyCode.R))
            {
                // Holding R eases the car's roll (z angle) toward zero at rate 3 per second, the
                // short way round, so a roll that reads near 360 goes up to it and not through 180.
                transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, Mathf.LerpAngle(transform.eulerAngles.z, 0, Time.deltaTime * 3f));
            }

            realtimeSinceStartup += Time.deltaTime;

            if (Input.GetKeyDown(KeyCode.H))
            {
                mainLights = !mainLights;
                lightsComponent.SetMainLights(mainLights);
            }
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                // The blinkers exclude each other: turning one on clears the other's flag, and
                // turning it off sends Stop.
                blinkLeft = !blinkLeft;
                if (blinkLeft)
                {
                    blinkRight = false;
                    lightsComponent.SetBlinker(BlinkType.BlinkLeft);
                }
                else
                {
                    lightsComponent.SetBlinker(BlinkType.Stop);
                }
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                blinkRight = !blinkRight;
                if (blinkRight)
                {
                    blinkLeft = false;
                    lightsComponent.SetBlinker(BlinkType.BlinkRight);
                }
                else
                {
                    lightsComponent.SetBlinker(BlinkType.Stop);
                }
            }
            // The brake and reverse flags are the ones last computed in FixedUpdate.
            lightsComponent.SetBrakeLights(brake);
            lightsComponent.SetReverseLights(reverse);
            lightsComponent.UpdateLights(realtimeSinceStartup);

            if(lightObject)
            {
                // The extra light follows EnviroSkyMgr's night state, and SetActive is called only
                // when the state actually changes.
                if(EnviroSkyMgr.instance.IsNight())
                {
                    if (!lightObject.activeSelf)
                    {
                        lightObject.SetActive(true);
                    }
                }
                else
                {
                    if(lightObject.activeSelf)
                    {
                        lightObject.SetActive(false);
                    }
                }
            }
        }

        public float rpm;
        public GameObject[] disableWhenFPS;

        
    }

    /// <summary>
    /// One axle of a car: its two wheel colliders, and whether the engine drives them and the
    /// steering turns them.
    /// </summary>
    [System.Serializable]
    public class AxleInfo
    {
        public WheelCollider leftWheel;
        public WheelCollider rightWheel;
        public bool motor;
        public bool steering;
    }
}
