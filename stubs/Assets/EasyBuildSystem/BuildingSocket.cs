// Stand-in for the Easy Build System package's socket (BuildingSocket): a point on a part or in the
// scene where given parts snap. It answers the snapping point for a part, whether a placed part
// already sits there, shows a ghost of a part at the point (with a trigger box around it that the
// placer aims at) and snaps a part onto the point.
using System;
using System.Collections.Generic;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using UnityEngine;

namespace EasyBuildSystem.Features.Runtime.Buildings.Socket
{
    public class BuildingSocket : MonoBehaviour
    {
        /// <summary>
        /// Where a part (matched by its identifier) goes, in the socket's space.
        /// </summary>
        [Serializable]
        public class SnappingPointSettings
        {
            public BuildingPart BuildingPart;
            public Vector3 Position;
            public Vector3 Rotation;
        }

        public List<SnappingPointSettings> SnappingPoints = new List<SnappingPointSettings>();

        BuildingPart m_Preview;
        BoxCollider m_Collider;

        /// <summary>
        /// The ghost shown at the socket, or null.
        /// </summary>
        public BuildingPart Preview => m_Preview;

        /// <summary>
        /// The trigger box around the ghost, on a child in the Ignore Raycast layer so that it
        /// blocks no other ray; off while no ghost is shown.
        /// </summary>
        public Collider Collider
        {
            get
            {
                if (m_Collider == null)
                {
                    GameObject holder = new GameObject("Socket Collider");
                    holder.layer = LayerMask.NameToLayer("Ignore Raycast");
                    holder.transform.SetParent(transform, false);
                    m_Collider = holder.AddComponent<BoxCollider>();
                    m_Collider.isTrigger = true;
                    m_Collider.enabled = false;
                }
                return m_Collider;
            }
        }

        /// <summary>
        /// Whether a placed part already sits on one of the socket's points.
        /// </summary>
        public bool SocketBusy
        {
            get
            {
                BuildingPart owner = GetComponentInParent<BuildingPart>(true);
                foreach (BuildingPart placed in BuildingManager.Instance.RegisteredBuildingParts)
                {
                    if (placed == null || placed == owner || placed.State != BuildingPart.StateType.PLACED)
                    {
                        continue;
                    }
                    foreach (SnappingPointSettings point in SnappingPoints)
                    {
                        if (Matches(point, placed) && Vector3.Distance(placed.transform.position, transform.TransformPoint(point.Position)) < 0.1f)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        private void OnEnable()
        {
            if (BuildingManager.Instance)
            {
                BuildingManager.Instance.Register(this);
            }
        }

        private void OnDisable()
        {
            ClearPreview();
            if (BuildingManager.Instance)
            {
                BuildingManager.Instance.Unregister(this);
            }
        }

        static bool Matches(SnappingPointSettings point, BuildingPart part)
        {
            return point.BuildingPart != null && part != null && point.BuildingPart.GetGeneralSettings.Identifier == part.GetGeneralSettings.Identifier;
        }

        /// <summary>
        /// The socket's point for the part, or null when the socket does not take it.
        /// </summary>
        public SnappingPointSettings GetOffset(BuildingPart part)
        {
            return SnappingPoints.Find(point => Matches(point, part));
        }

        /// <summary>
        /// Shows a ghost of the point's part on the point and turns the aiming box on around it.
        /// </summary>
        public void ShowPreview(SnappingPointSettings offset, bool aimed)
        {
            ClearPreview();
            m_Preview = Instantiate(offset.BuildingPart, transform.TransformPoint(offset.Position), transform.rotation * Quaternion.Euler(offset.Rotation));
            m_Preview.ChangeState(BuildingPart.StateType.PREVIEW);

            BoxCollider box = (BoxCollider)Collider;
            Bounds bounds = m_Preview.GetModelSettings.ModelBounds;
            Vector3 scale = box.transform.lossyScale;
            box.center = box.transform.InverseTransformPoint(bounds.center);
            box.size = new Vector3(bounds.size.x / scale.x, bounds.size.y / scale.y, bounds.size.z / scale.z);
            box.enabled = true;
        }

        public void ClearPreview()
        {
            if (m_Preview != null)
            {
                Destroy(m_Preview.gameObject);
            }
            m_Preview = null;
            if (m_Collider != null)
            {
                m_Collider.enabled = false;
            }
        }

        /// <summary>
        /// Moves the part onto the point, turned further by the extra rotation.
        /// </summary>
        public void Snap(BuildingPart part, SnappingPointSettings offset, Vector3 rotation)
        {
            part.transform.position = transform.TransformPoint(offset.Position);
            part.transform.rotation = transform.rotation * Quaternion.Euler(offset.Rotation + rotation);
        }
    }
}
