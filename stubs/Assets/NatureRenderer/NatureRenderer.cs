// Stand-in for the Nature Renderer package's per-camera renderers (VisualDesignCafe), for what the
// game uses of them: the pool hands out one renderer per camera, found by the camera's id, and a
// renderer holds the camera whose view it draws from. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace VisualDesignCafe.Rendering.Instancing
{
    public struct CameraId
    {
        readonly int id;

        CameraId(int id)
        {
            this.id = id;
        }

        public static CameraId GetId(Camera camera)
        {
            return new CameraId(camera.GetInstanceID());
        }
    }

    public class CameraRenderer
    {
        public Camera ReferenceCamera { get; private set; }

        public void SetReferenceCamera(Camera camera)
        {
            ReferenceCamera = camera;
        }
    }

    public static class RendererPool
    {
        static readonly Dictionary<CameraId, CameraRenderer> cameras = new Dictionary<CameraId, CameraRenderer>();

        public static CameraRenderer GetCamera(CameraId id)
        {
            if (!cameras.TryGetValue(id, out CameraRenderer renderer))
            {
                renderer = new CameraRenderer();
                cameras[id] = renderer;
            }
            return renderer;
        }
    }
}
