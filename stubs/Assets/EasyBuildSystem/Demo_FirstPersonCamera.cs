// Stand-in for the Easy Build System first-person demo camera as the game changed it
// (Demo_FirstPersonCamera): mouse look. The mouse axes turn the target rotations of the player's
// body (yaw) and of its camera (pitch), with the menu's sensitivity and inversion, while the cursor
// is locked; each frame the body and the camera are set to them, and the camera eases back to its
// place on the body. lookDown tips the view down (the hammer swing) and lookCenter brings it back
// to returnRotation. While the cursor is free and no scripted look runs, the camera is left to
// whatever drives it (the register, the tyre minigame, a monitor).
using UnityEngine;
using SlimUI.ModernMenu;

namespace EasyBuildSystem.Examples.Bases.Scripts.FirstPerson
{
    public class Demo_FirstPersonCamera : MonoBehaviour
    {
        public static Demo_FirstPersonCamera instance;

        public static bool lookDown;
        public static bool lookCenter;

        /// <summary>
        /// The body's rotation.
        /// </summary>
        public Quaternion m_CharacterTargetRot;

        /// <summary>
        /// The camera's rotation relative to the body.
        /// </summary>
        public Quaternion m_CameraTargetRot;

        /// <summary>
        /// Where lookCenter brings the camera back to.
        /// </summary>
        public Quaternion returnRotation;

        // Degrees per unit of mouse axis at sensitivity 1, and how fast the scripted looks turn.
        const float Speed = 2f;
        const float ScriptedLookSpeed = 10f;

        Transform m_Camera;
        Vector3 m_CameraPosition;

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            Camera camera = GetComponentInChildren<Camera>();
            m_Camera = camera ? camera.transform : null;
            m_CharacterTargetRot = transform.localRotation;
            m_CameraTargetRot = m_Camera ? m_Camera.localRotation : Quaternion.identity;
            m_CameraPosition = m_Camera ? m_Camera.localPosition : Vector3.zero;
            returnRotation = m_CameraTargetRot;
        }

        private void Update()
        {
            if (lookDown)
            {
                m_CameraTargetRot = Quaternion.Slerp(m_CameraTargetRot, Quaternion.Euler(60, 0, 0), Time.deltaTime * ScriptedLookSpeed);
            }
            else if (lookCenter)
            {
                m_CameraTargetRot = Quaternion.Slerp(m_CameraTargetRot, returnRotation, Time.deltaTime * ScriptedLookSpeed);
            }
            else if (Cursor.lockState != CursorLockMode.Locked)
            {
                return;
            }
            else
            {
                float yaw = Input.GetAxis("Mouse X") * Speed * UISettingsManager.sliderValueSensitivity;
                float pitch = Input.GetAxis("Mouse Y") * Speed * UISettingsManager.sliderValueSensitivity;
                if (UISettingsManager.invertMouseX) yaw = -yaw;
                if (UISettingsManager.invertMouseY) pitch = -pitch;
                m_CharacterTargetRot *= Quaternion.Euler(0, yaw, 0);
                m_CameraTargetRot = ClampPitch(m_CameraTargetRot * Quaternion.Euler(-pitch, 0, 0));
            }

            transform.localRotation = m_CharacterTargetRot;
            if (m_Camera)
            {
                m_Camera.localRotation = m_CameraTargetRot;
                m_Camera.localPosition = Vector3.Lerp(m_Camera.localPosition, m_CameraPosition, Time.deltaTime * 10);
            }
        }

        // Keeps the view between straight up and straight down.
        static Quaternion ClampPitch(Quaternion rotation)
        {
            float pitch = rotation.eulerAngles.x;
            if (pitch > 180) pitch -= 360;
            return Quaternion.Euler(Mathf.Clamp(pitch, -90, 90), 0, 0);
        }
    }
}
