/*
 * Mouse-look for a camera that starts disabled. While it is enabled and the cursor is hidden, it
 * adds scaled mouse deltas to yaw and pitch, clamps pitch and sets the local rotation. Enabling
 * and disabling it swap which of CameraFollow's two cameras is on.
 */
using UnityEngine;
using SlimUI.ModernMenu;
using GleyTrafficSystem;

public class ClampedCamera : MonoBehaviour
{

    public static ClampedCamera instance;
    [Tooltip("Limits vertical camera rotation. Prevents the flipping that happens when rotation goes above 90.")]
    [Range(0f, 90f)][SerializeField] float yRotationLimit = 88f;

    Vector2 rotation = Vector2.zero;

    const string xAxis = "Mouse X";
    const string yAxis = "Mouse Y";

    void Awake()
    {
        instance = this;
        // Stays off until something enables it, which also runs the camera swap in OnEnable.
        enabled = false;
    }

    void Update()
    {
        if (Cursor.visible) return;

        rotation.x += Input.GetAxis(xAxis) * UISettingsManager.sliderValueSensitivity;
        rotation.y += Input.GetAxis(yAxis) * UISettingsManager.sliderValueSensitivity;
        // Only pitch is clamped: with the limit at 88, an accumulated 95 becomes 88, while yaw
        // grows without bound.
        rotation.y = Mathf.Clamp(rotation.y, -yRotationLimit, yRotationLimit);
        var xQuat = Quaternion.AngleAxis(rotation.x, Vector3.up);
        var yQuat = Quaternion.AngleAxis(rotation.y, Vector3.left);
        transform.localRotation = xQuat * yQuat;
    }

    void OnEnable()
    {
        if (!CameraFollow.instance) return;
        CameraFollow.instance.carCamera.enabled = true;
        CameraFollow.instance.playerCamera.enabled = false;
    }

    void OnDisable()
    {
        if (!CameraFollow.instance) return;
        CameraFollow.instance.carCamera.enabled = false;
        CameraFollow.instance.playerCamera.enabled = true;
    }
}
