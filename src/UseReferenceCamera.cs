/*
 * Makes the instancing renderer for this object's camera use the assigned reference camera. It
 * checks every frame, in the editor too because of ExecuteAlways, and reassigns only when the
 * camera differs.
 */
using UnityEngine;
using VisualDesignCafe.Rendering.Instancing;

[ExecuteAlways()]
public class UseReferenceCamera : MonoBehaviour
{
    [SerializeField()]
    private Camera _referenceCamera;
    private Camera _camera;
    int _delay = 1;

    void Start()
    {
        _camera = GetComponent<Camera>();
    }

    void Update()
    {
        _delay--;
        if (_delay <= 0)
        {
            CameraRenderer cameraRenderer = RendererPool.GetCamera(CameraId.GetId(_camera));
            if (cameraRenderer != null && cameraRenderer.ReferenceCamera != _referenceCamera)
            {
                cameraRenderer.SetReferenceCamera(_referenceCamera);
            }
        }
    }
}
