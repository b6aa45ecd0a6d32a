/*
 * Follows a car with its own camera and swaps between that camera and the player camera. Awake
 * stores the static instance and starts the component disabled, so the car view stays off until a
 * caller such as PlayerCar enables it. OnEnable and OnDisable turn one camera on and the other
 * off. Update toggles first-person view with V and gathers a mouse yaw offset. FixedUpdate places
 * a chase view behind the target at a damped angle and height, and LateUpdate pins the camera to
 * fpsTarget instead. The chase view runs only while fpsTarget is missing or fps is false.
 */
using UnityEngine;

using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using SlimUI.ModernMenu;

namespace GleyTrafficSystem
{
    public class CameraFollow : MonoBehaviour
    {

        public Camera playerCamera;
        public Camera carCamera;

        public static CameraFollow instance;

        public Transform target;
        public Transform fpsTarget;
        public bool shouldRotate = true;
        public float distance = 10f;
        public float height = 5f;
        public float heightDamping = 2f;
        public float rotationDamping = 3.0f;

        private float wantedRotationAngle;
        private float wantedHeight;

        private float currentRotationAngle;
        private float currentHeight;

        private Quaternion currentRotation;

        public bool fps = false;

        public Vector3 offset;
        private float rightOffset;

        private void Awake()
        {
            // Each Awake overwrites the static instance, so with several of these components the
            // last one to wake is the one callers reach.
            instance = this;

            fps = false;

            // The component starts off, so the car camera stays disabled until something sets
            // enabled to true.
            enabled = false;
        }

        private void OnEnable()
        {
            carCamera.enabled = true;
            playerCamera.enabled = false;

            if (target)
            {
                transform.position = target.position;
            }
        }

        private void OnDisable()
        {
            carCamera.enabled = false;
            playerCamera.enabled = true;
        }

        void Update()
        {
            if(Input.GetKeyDown(KeyCode.V))
            {
                fps = !fps;
            }

            // The mouse delta is per frame, so it is read here, once for each frame, and not in
            // the physics step; as there, the chase view only, and not while the game is paused.
            if (target && !(fpsTarget && fps) && Time.timeScale > 0f)
            {
                float _lookHor = Input.GetAxis("Mouse X");
                if (UISettingsManager.invertMouseX)
                    _lookHor *= -1;

                // The yaw offset grows without bound and is added to the car's heading in
                // FixedUpdate. For example, a Mouse X of 1 with fixedDeltaTime 0.02 and
                // sensitivity 1 adds 1 × 0.02 × 70 × 1 = 1.4 degrees in that frame.
                rightOffset += _lookHor * Time.fixedDeltaTime * 70f * UISettingsManager.sliderValueSensitivity;
            }
        }

        void FixedUpdate()
        {
            // In first-person view LateUpdate owns the camera pose, so the chase placement is
            // skipped entirely.
            if (fpsTarget && fps)
            {
                return;
            }

            if (target)
            {
                wantedRotationAngle = target.eulerAngles.y;
                wantedRotationAngle += rightOffset;
                wantedHeight = target.position.y + height;

                currentRotationAngle = transform.eulerAngles.y;
                currentHeight = transform.position.y;

                // Each step closes a fraction of the gap. With rotationDamping 3 and a 0.02 s
                // step, that is 6% of the angle gap, and LerpAngle always turns the short way
                // round.
                currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);
                currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);
                currentRotation = Quaternion.Euler(0f, currentRotationAngle, 0f);

                // Start at the target, back off by distance along the damped heading only (so car
                // pitch and roll are ignored), then replace the height with the damped one.
                transform.position = target.position;
                transform.position -= currentRotation * Vector3.forward * distance;
                transform.position = new Vector3(transform.position.x, currentHeight, transform.position.z);

                if (shouldRotate)
                {
                    // The offset lets the camera aim at a point relative to the car's pivot, for
                    // example above the roof, rather than at the pivot itself.
                    transform.LookAt(target.position + offset);
                }
            }
        }

        void LateUpdate()
        {
            if(fps && fpsTarget)
            {
                // Position snaps to the FPS anchor each frame, while rotation eases toward it at a
                // fraction of 10 × deltaTime per frame.
                transform.position = fpsTarget.position;
                transform.rotation = Quaternion.Lerp(transform.rotation, fpsTarget.rotation, Time.deltaTime * 10f);
            }
        }
    }
}
