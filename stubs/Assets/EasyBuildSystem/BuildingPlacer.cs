// Stand-in for the Easy Build System package's placer (BuildingPlacer): in PLACE mode it shows a
// ghost of the selected part where the player looks (on a socket's ghost when aimed at one, else on
// the first surface within reach) and places the part there on a left click, when the spot is
// free: the socket holds no part yet, or nothing placed and nothing that is not a part overlaps it.
using EasyBuildSystem.Features.Runtime.Bases;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using EasyBuildSystem.Features.Runtime.Buildings.Socket;
using EasyBuildSystem.Features.Runtime.Extensions;
using SUPERCharacter;
using UnityEngine;

namespace EasyBuildSystem.Features.Runtime.Buildings.Placer
{
    public class BuildingPlacer : Singleton<BuildingPlacer>
    {
        public enum BuildMode
        {
            NONE,
            PLACE
        }

        // How far the player places, from the camera.
        const float PlaceRange = 6f;

        BuildMode m_BuildMode = BuildMode.NONE;
        BuildingPart m_SelectedBuildingPart;
        BuildingPart m_CurrentPreview;
        bool m_CanPlace;

        /// <summary>
        /// The ghost of the selected part while placing, or null.
        /// </summary>
        public BuildingPart GetCurrentPreview => m_CurrentPreview;

        public void SelectBuildingPart(BuildingPart part)
        {
            m_SelectedBuildingPart = part;
        }

        /// <summary>
        /// NONE drops the ghost; PLACE shows one of the selected part. With clearPreview a ghost
        /// already shown is dropped first, so that it is made again for the selected part.
        /// </summary>
        public void ChangeBuildMode(BuildMode mode, bool clearPreview)
        {
            if (clearPreview || mode == BuildMode.NONE)
            {
                ClearPreview();
            }
            m_BuildMode = mode;
            if (mode == BuildMode.PLACE && m_CurrentPreview == null && m_SelectedBuildingPart != null)
            {
                m_CurrentPreview = Instantiate(m_SelectedBuildingPart);
                m_CurrentPreview.ChangeState(BuildingPart.StateType.PREVIEW);
            }
        }

        void ClearPreview()
        {
            if (m_CurrentPreview != null)
            {
                Destroy(m_CurrentPreview.gameObject);
            }
            m_CurrentPreview = null;
        }

        private void Update()
        {
            if (m_BuildMode != BuildMode.PLACE || m_CurrentPreview == null || Camera.main == null)
            {
                return;
            }

            Transform view = Camera.main.transform;
            Ray ray = new Ray(view.position, view.forward);
            bool hitSurface = Raycast(ray, out RaycastHit hit);
            float reach = hitSurface ? hit.distance + 0.05f : PlaceRange;

            BuildingSocket socket = AimedSocket(ray, reach, out BuildingSocket.SnappingPointSettings offset);
            if (socket != null)
            {
                socket.Snap(m_CurrentPreview, offset, Vector3.zero);
                m_CanPlace = !socket.SocketBusy;
            }
            else if (hitSurface)
            {
                m_CurrentPreview.transform.position = hit.point;
                m_CurrentPreview.transform.rotation = Quaternion.Euler(0, view.eulerAngles.y, 0);
                m_CanPlace = IsFree(m_CurrentPreview);
            }
            else
            {
                m_CanPlace = false;
            }

            if (m_CanPlace && Input.GetKeyDown(KeyCode.Mouse0))
            {
                Transform pose = m_CurrentPreview.transform;
                BuildingManager.Instance.PlaceBuildingPart(m_SelectedBuildingPart, pose.position, pose.rotation, pose.localScale, true);
            }
        }

        /// <summary>
        /// The first solid surface along the ray within reach, looking through the player and what
        /// the player carries.
        /// </summary>
        static bool Raycast(Ray ray, out RaycastHit hit)
        {
            Vector3 origin = ray.origin;
            float range = PlaceRange;
            for (int i = 0; i < 8 && range > 0; i++)
            {
                if (!Physics.Raycast(origin, ray.direction, out hit, range, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                {
                    return false;
                }
                Transform t = hit.collider.transform;
                bool lookedThrough = (SUPERCharacterAIO.instance && t.IsChildOf(SUPERCharacterAIO.instance.transform))
                    || (Pickable.current && t.IsChildOf(Pickable.current.transform));
                if (!lookedThrough)
                {
                    hit.distance = Vector3.Distance(ray.origin, hit.point);
                    return true;
                }
                float step = hit.distance + 0.01f;
                origin += ray.direction * step;
                range -= step;
            }
            hit = default(RaycastHit);
            return false;
        }

        /// <summary>
        /// The nearest socket that takes the part and shows a ghost whose box the ray meets
        /// before the reach.
        /// </summary>
        BuildingSocket AimedSocket(Ray ray, float reach, out BuildingSocket.SnappingPointSettings offset)
        {
            BuildingSocket best = null;
            offset = null;
            float bestDistance = reach;
            foreach (BuildingSocket socket in BuildingManager.Instance.RegisteredBuildingSockets)
            {
                if (socket == null || socket.Preview == null || !socket.Collider.enabled)
                {
                    continue;
                }
                BuildingSocket.SnappingPointSettings point = socket.GetOffset(m_CurrentPreview);
                if (point != null && socket.Collider.bounds.IntersectRay(ray, out float distance) && distance <= bestDistance)
                {
                    best = socket;
                    offset = point;
                    bestDistance = distance;
                }
            }
            return best;
        }

        /// <summary>
        /// Whether nothing placed and nothing that is not a part overlaps the ghost. The box is
        /// shrunk a little so that the ground it stands on does not count.
        /// </summary>
        static bool IsFree(BuildingPart preview)
        {
            Bounds bounds = preview.GetModelSettings.ModelBounds;
            Vector3 size = Vector3.Max(bounds.size - Vector3.one * 0.1f, Vector3.zero);
            foreach (Collider collider in PhysicsExtension.GetNeighborsType<Collider>(bounds.center, size, Quaternion.identity, Physics.AllLayers, QueryTriggerInteraction.Ignore))
            {
                BuildingPart owner = collider.GetComponentInParent<BuildingPart>();
                if (owner == preview)
                {
                    continue;
                }
                if (owner == null || owner.State == BuildingPart.StateType.PLACED)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
