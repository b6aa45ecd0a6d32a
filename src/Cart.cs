/*
 * Lets the player take over a wheeled cart, drive it, and leave it, carrying nearby boxes along. A
 * one-second hold of E in Hold sets the shared static isUsing to this cart and swaps the
 * first-person camera and controller for a seat camera. It also parents boxes within carryRange to
 * the cart with their collisions against it switched off. While isUsing points here, Update turns
 * axis input into wheel torque, steering and braking, and R resets the pose. After a one-second
 * cooldown, E or F reverses the takeover and drops the player beside the cart. LateUpdate eases
 * the seat camera toward sitPosition.
 */
using System.Collections;
using System.Collections.Generic;
using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using Group3d.Notifications;
using UnityEngine;
using UnityEngine.Localization.Settings;
using CharacterController = UnityEngine.CharacterController;
using Object = UnityEngine.Object;

public class Cart : MonoBehaviour, SUPERCharacter.IInteractable
{
    /// <summary>
    /// Shared by every cart: Usable requires it to be null, so at most one cart is driven at a
    /// time, and Update and LateUpdate act only on the cart it points to.
    /// </summary>
    public static Cart isUsing;
    public Transform sitPosition;
    /// <summary>
    /// Set on entry and exit; the exit keys are honoured only more than one second after it.
    /// </summary>
    private float lastInteractTime;
    private Rigidbody rb;
    /// <summary>
    /// Starting pose captured in Start and written back by ResetIt.
    /// </summary>
    private Vector3 basePos;
    private Quaternion baseRot;
    public Transform centerOfMass;
    public WheelCollider[] wheelColliders;
    
    public float maxMotorTorque = 10; // Максимальная сила двигателя
    public float maxSteeringAngle = 10f; // Максимальный угол поворота колес
    public List<WheelCollider> steerWheels = new List<WheelCollider>();
    /// <summary>
    /// Boxes attached on entry; Hold replaces the list and the exit branch detaches its entries.
    /// </summary>
    private List<Box> boxes = new List<Box>();
    /// <summary>
    /// Radius around the cart's position used to gather boxes; CartSendToWarehouse reads it too.
    /// </summary>
    public float carryRange = 3.0f;
    
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // rb.centerOfMass is in the cart's local space, so the marker's localPosition matches it
        // only when the marker is a direct child of the cart.
        rb.centerOfMass = centerOfMass.localPosition;
        basePos = rb.position;
        baseRot = rb.rotation;
        // Overwrites any array assigned in the Inspector with every WheelCollider found under the
        // cart.
        wheelColliders = GetComponentsInChildren<WheelCollider>();
        // The cart's own colliders are told to ignore each wheel collider, so the body and its
        // wheels never register contacts with each other.
        foreach (Collider col in GetComponents<Collider>())
        {
            foreach (WheelCollider wheel in wheelColliders)
            {
                Physics.IgnoreCollision(col, wheel);
            }
        }
    }
    


    // Update is called once per frame
    void Update()
    {
        if (isUsing==this)
        {
            // The cooldown keeps a fresh press from ending a drive that began less than a second
            // ago.
            if ((Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.F)) && Time.time > lastInteractTime + 1.0f)
            {
                isUsing = null;
                lastInteractTime = Time.time;
                // The parked cart is kinematic so it stays put; Hold makes it dynamic again.
                rb.isKinematic = true;
                ClampedCamera.instance.enabled = false;
                Demo_FirstPersonCamera.instance.enabled = true;
                Demo_FirstPersonController.instance.enabled = true;
                // Drop point is 2 m to the cart's left and 2 m up; if a 0.9 m sphere there
                // overlaps any non-trigger collider on any layer, the point falls back to 2 m
                // straight up.
                Vector3 offset = (-transform.right) * 2f + Vector3.up*2f;
                if (Physics.CheckSphere(transform.position + offset,0.9f,~0,QueryTriggerInteraction.Ignore))
                {
                    offset = Vector3.up * 2f;
                }
                
                // The player is placed before the CharacterController is switched back on in the
                // next step.
                SUPERCharacter.SUPERCharacterAIO.instance.transform.position = transform.position +  offset;
                Demo_FirstPersonController.instance.GetComponent<CharacterController>().enabled = true;

                // Each surviving box is made dynamic again, unparented in place, and allowed to
                // collide with the cart; destroyed entries fail the Unity null check and are
                // skipped.
                foreach (Box box in boxes)
                {
                    if (box)
                    {
                        if (box.rb)
                        {
                            box.rb.isKinematic = false;
                        }
                        box.transform.SetParent(null,true);
                        foreach (var col in GetComponents<Collider>())
                        {
                            foreach (var boxCollider in box.GetComponentsInChildren<Collider>())
                            {
                                Physics.IgnoreCollision(col,boxCollider,false);
                            }
                        }
                    }
                }
                // Returning skips the driving input on the exit frame.
                return;
            }

            if (Input.GetKeyDown(KeyCode.R))
            {
                ResetIt();
                return;
            }

            Vector2 moveInput = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
            // Example: Vertical 0.5 and Horizontal -1 with the defaults give 5 torque on every
            // wheel and -10 degrees on the steering wheels.
            float motorTorque = maxMotorTorque * moveInput.y;
            float steeringAngle = maxSteeringAngle * moveInput.x;
            bool isBraking = Input.GetKey(KeyCode.Space);
            foreach (WheelCollider wheel in wheelColliders)
            {
                wheel.motorTorque = motorTorque;
                // Every wheel gets torque and braking, but only those also listed in steerWheels
                // turn.
                if (steerWheels.Contains(wheel))
                {
                    wheel.steerAngle = steeringAngle;
                }
                
                    
                if (isBraking)
                {
                    // A fixed 500 brake torque applies while Space is held and is released to 0
                    // otherwise.
                    wheel.brakeTorque = 500;
                }
                else
                {
                    wheel.brakeTorque = 0;
                }
            }
        }
    }

    void LateUpdate()
    {
        if (isUsing==this)
        {
            // The lerp factor is deltaTime*20: at 60 fps that is about 0.33, so a third of the gap
            // closes each frame; at frame times over 0.05 s Lerp clamps and the camera snaps.
            ClampedCamera.instance.transform.position =Vector3.Lerp(ClampedCamera.instance.transform.position, sitPosition.position,Time.deltaTime*20);
        }
    }
    /// <summary>
    /// Zeroes both velocities and teleports through the Rigidbody to the pose saved in Start.
    /// </summary>
    public void ResetIt()
    {
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        rb.position = basePos;
        rb.rotation = baseRot;
    }
    /// <summary>
    /// Copies a wheel collider's simulated world pose onto its first child transform; a collider
    /// with no children is left alone.
    /// </summary>
    public void ApplyLocalPositionToVisuals(WheelCollider collider)
    {
        if (collider.transform.childCount == 0) {
            return;
        }

        Transform visualWheel = collider.transform.GetChild(0);

        Vector3 position;
        Quaternion rotation;
        collider.GetWorldPose(out position, out rotation);

        visualWheel.transform.position = position;
        visualWheel.transform.rotation = rotation;
    }
    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    /// <summary>
    /// The cart is usable only while enabled, while no cart is in use, and once the tutorial is
    /// complete.
    /// </summary>
    public bool Usable()
    {
        return enabled && isUsing == null && TutorialManager.instance.IsCompleted();
    }

    public void Interact()
    {
        StartCoroutine(Hold());
    }
    
    float holdTime = 0;
    /// <summary>
    /// Accumulates deltaTime while the key stays down and mirrors it on the slider; releasing early
    /// leaves holdTime under 1, so nothing happens beyond resetting the slider.
    /// </summary>
    IEnumerator Hold()
    {
        
        holdTime = 0;
        while (holdTime<1f && Input.GetKey(InteractKey()))
        {
            holdTime += Time.deltaTime * 1f;
            UIManager.instance.interactionSlider.value = holdTime;
            yield return new WaitForEndOfFrame();
        }

        UIManager.instance.interactionSlider.value = 0;
        if (holdTime >= 1f)
        {
            isUsing = this;
            lastInteractTime = Time.time;
            ClampedCamera.instance.enabled = true;

            GleyTrafficSystem.CameraFollow.instance.carCamera.tag = "MainCamera";
            Demo_FirstPersonCamera.instance.enabled = false;
            Demo_FirstPersonController.instance.enabled = false;
            Demo_FirstPersonController.instance.GetComponent<CharacterController>().enabled = false;
            ClampedCamera.instance.transform.position = sitPosition.position;
            ClampedCamera.instance.transform.rotation = sitPosition.rotation;

            // Making the cart dynamic lets the wheel colliders move it.
            rb.isKinematic = false;

            // The equipped item and any held pickable are released before driving starts.
            if (PlayerEquipment.instance.current>=0)
            {
                PlayerEquipment.instance.OnDeselect(false);
            }
            if (Pickable.current)
            {
                Pickable.current.OnThrow(0f, false);
            }

            // The gathered boxes are kept so the exit branch can release exactly these.
            boxes = Box.GetNearests(transform.position,carryRange);
            foreach (Box box in boxes)
            {
                if (box)
                {
                    if (box.rb)
                    {
                        box.rb.isKinematic = true;
                    }
                    // Parented with world pose kept and made kinematic so they ride along;
                    // ignoring collisions stops them shoving the cart.
                    box.transform.SetParent(transform,true);
                    foreach (var col in GetComponents<Collider>())
                    {
                        foreach (var boxCollider in box.GetComponentsInChildren<Collider>())
                        {
                            Physics.IgnoreCollision(col,boxCollider);
                        }
                    }
                }
            }
        }
    }

    public void Show()
    {
        // The prompt stays up only while Show keeps being called: each call cancels the pending
        // Hide and schedules a new one 0.1 s later.
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI","Hold to Use"),InteractKey().ToString());
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide",0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
