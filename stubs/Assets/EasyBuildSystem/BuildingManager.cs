// Stand-in for the Easy Build System package's manager (BuildingManager): the parts that can be
// built (looked up by identifier or name), the placed parts and the sockets that are registered,
// and placing a part, which raises OnPlacingBuildingPartEvent.
using System.Collections.Generic;
using EasyBuildSystem.Features.Runtime.Bases;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using EasyBuildSystem.Features.Runtime.Buildings.Socket;
using UnityEngine;
using UnityEngine.Events;

namespace EasyBuildSystem.Features.Runtime.Buildings.Manager
{
    public class BuildingManager : Singleton<BuildingManager>
    {
        /// <summary>
        /// The parts that can be built: the originals that placing copies.
        /// </summary>
        public List<BuildingPart> BuildingPartReferences = new List<BuildingPart>();

        /// <summary>
        /// Every placed part.
        /// </summary>
        public List<BuildingPart> RegisteredBuildingParts { get; } = new List<BuildingPart>();

        /// <summary>
        /// Every active socket that is not on a ghost.
        /// </summary>
        public List<BuildingSocket> RegisteredBuildingSockets { get; } = new List<BuildingSocket>();

        public UnityEvent<BuildingPart> OnPlacingBuildingPartEvent = new UnityEvent<BuildingPart>();

        private void Start()
        {
            // Parts and sockets that started before the manager was there.
            foreach (BuildingPart part in FindObjectsOfType<BuildingPart>())
            {
                if (part.State == BuildingPart.StateType.PLACED)
                {
                    Register(part);
                }
            }
            foreach (BuildingSocket socket in FindObjectsOfType<BuildingSocket>())
            {
                Register(socket);
            }
        }

        public BuildingPart GetBuildingPartByIdentifier(string identifier)
        {
            return BuildingPartReferences.Find(part => part != null && part.GetGeneralSettings.Identifier == identifier);
        }

        public BuildingPart GetBuildingPartByName(string name)
        {
            return BuildingPartReferences.Find(part => part != null && part.GetGeneralSettings.Name == name);
        }

        /// <summary>
        /// Builds a copy of the part at the pose; the placing event is raised when asked (loading a
        /// save places its parts without it).
        /// </summary>
        public BuildingPart PlaceBuildingPart(BuildingPart part, Vector3 position, Quaternion rotation, Vector3 scale, bool raiseEvent)
        {
            BuildingPart placed = Instantiate(part, position, rotation);
            placed.transform.localScale = scale;
            placed.ChangeState(BuildingPart.StateType.PLACED);
            if (raiseEvent)
            {
                OnPlacingBuildingPartEvent.Invoke(placed);
            }
            return placed;
        }

        internal void Register(BuildingPart part)
        {
            if (!RegisteredBuildingParts.Contains(part))
            {
                RegisteredBuildingParts.Add(part);
            }
            foreach (BuildingSocket socket in part.GetComponentsInChildren<BuildingSocket>())
            {
                Register(socket);
            }
        }

        internal void Unregister(BuildingPart part)
        {
            RegisteredBuildingParts.Remove(part);
            foreach (BuildingSocket socket in part.GetComponentsInChildren<BuildingSocket>(true))
            {
                Unregister(socket);
            }
        }

        /// <summary>
        /// Registers an active socket unless it sits on a ghost.
        /// </summary>
        internal void Register(BuildingSocket socket)
        {
            BuildingPart owner = socket.GetComponentInParent<BuildingPart>(true);
            if (socket.isActiveAndEnabled && (owner == null || owner.State == BuildingPart.StateType.PLACED) && !RegisteredBuildingSockets.Contains(socket))
            {
                RegisteredBuildingSockets.Add(socket);
            }
        }

        internal void Unregister(BuildingSocket socket)
        {
            RegisteredBuildingSockets.Remove(socket);
        }
    }
}
