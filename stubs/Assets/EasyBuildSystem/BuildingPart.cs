// Stand-in for the Easy Build System package's building part (BuildingPart), with the save data the
// game added to it. A part is PLACED (a built part: registered with the BuildingManager, saved,
// usable) or a PREVIEW (a ghost that shows where a part would go: not registered, its colliders
// off). A part made in the scene starts placed. GetSaveData reads back what SaveManager restores
// from the part's game components.
using System;
using System.Collections.Generic;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;
using UnityEngine;

namespace EasyBuildSystem.Features.Runtime.Buildings.Part
{
    public class BuildingPart : MonoBehaviour
    {
        public enum StateType
        {
            PREVIEW,
            PLACED
        }

        [Serializable]
        public class GeneralSettings
        {
            /// <summary>
            /// What the manager finds the part by, the same for every copy of the part.
            /// </summary>
            public string Identifier = "";
            public string Name = "";
            public string Type = "";
            /// <summary>
            /// The hammer does not pack the part into a box.
            /// </summary>
            public bool CantBreakable;
            // Settings the game reads when it shows where a held part can go.
            public bool CheckPhysics;
            public Vector3 CheckPhysicsOffset;
            public float CheckPhysicsRange = 0.5f;
            public bool CheckType;
            public bool CheckBounds;
            public float SocketCheckRange = 0.5f;
        }

        public class ModelSettings
        {
            /// <summary>
            /// The world box around the part's colliders.
            /// </summary>
            public Bounds ModelBounds;
        }

        /// <summary>
        /// A placed part as the save keeps it: which part, where, and the state of its game
        /// components (see GetSaveData).
        /// </summary>
        [Serializable]
        public class SaveSettings
        {
            public string Identifier;
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Scale;
            public bool IsUnlocked;
            public int Upgrade;
            public List<string> GroceryDatas;
            public bool boolData;
            public int intData;
            public float floatData;
            public string stringData;
        }

        [SerializeField] GeneralSettings m_GeneralSettings = new GeneralSettings();
        [SerializeField] StateType m_State = StateType.PLACED;

        public GeneralSettings GetGeneralSettings => m_GeneralSettings;

        public ModelSettings GetModelSettings
        {
            get
            {
                ModelSettings settings = new ModelSettings { ModelBounds = new Bounds(transform.position, Vector3.zero) };
                bool first = true;
                foreach (Collider collider in Colliders)
                {
                    if (first)
                    {
                        settings.ModelBounds = collider.bounds;
                        first = false;
                    }
                    else
                    {
                        settings.ModelBounds.Encapsulate(collider.bounds);
                    }
                }
                return settings;
            }
        }

        /// <summary>
        /// The part's colliders, also those switched off.
        /// </summary>
        public List<Collider> Colliders => new List<Collider>(GetComponentsInChildren<Collider>(true));

        public StateType State => m_State;

        private void Start()
        {
            if (m_State == StateType.PLACED && BuildingManager.Instance)
            {
                BuildingManager.Instance.Register(this);
            }
        }

        private void OnDestroy()
        {
            if (BuildingManager.Instance)
            {
                BuildingManager.Instance.Unregister(this);
            }
        }

        internal void ChangeState(StateType state)
        {
            m_State = state;
            if (state == StateType.PREVIEW)
            {
                // A ghost is looked through and does not block anything.
                foreach (Collider collider in Colliders)
                {
                    collider.enabled = false;
                }
                if (BuildingManager.Instance)
                {
                    BuildingManager.Instance.Unregister(this);
                }
            }
            else if (BuildingManager.Instance)
            {
                BuildingManager.Instance.Register(this);
            }
        }

        /// <summary>
        /// What SaveManager stores for the part and gives back when it loads: the pose, the pump's
        /// unlock and upgrade, a shelf's goods, cashier flag and selected item, a vending
        /// machine's goods, the durability, a sign's text, and a dispenser's or bin's amount.
        /// The intData of a dispenser or bin wins over a shelf's, as on loading.
        /// </summary>
        public SaveSettings GetSaveData()
        {
            SaveSettings data = new SaveSettings
            {
                Identifier = m_GeneralSettings.Identifier,
                Position = transform.position,
                Rotation = transform.rotation,
                Scale = transform.localScale
            };

            UpgradeablePump pump = GetComponentInChildren<UpgradeablePump>();
            if (pump)
            {
                data.IsUnlocked = pump.firstPump && pump.firstPump.isUnlocked;
                data.Upgrade = pump.currentUpgrade;
            }

            Shelf shelf = GetComponentInChildren<Shelf>();
            if (shelf)
            {
                data.GroceryDatas = new List<string>(shelf.groceryObjects);
                data.boolData = shelf.cashierCanFill;
                data.intData = shelf.selectedItemIndex;
            }

            VendingMachine vendingMachine = GetComponentInChildren<VendingMachine>();
            if (vendingMachine)
            {
                data.GroceryDatas = new List<string>(vendingMachine.itemsInside);
            }

            Durability durability = GetComponentInChildren<Durability>();
            if (durability)
            {
                data.floatData = durability.durability;
            }

            Sign sign = GetComponentInChildren<Sign>();
            if (sign)
            {
                data.stringData = sign.text;
            }

            if (GetComponentInChildren<ToiletPaperDispenser>()) data.intData = GetComponentInChildren<ToiletPaperDispenser>().remaining;
            else if (GetComponentInChildren<SoapDispenser>()) data.intData = GetComponentInChildren<SoapDispenser>().remaining;
            else if (GetComponentInChildren<PaperTowelDispenser>()) data.intData = GetComponentInChildren<PaperTowelDispenser>().remaining;
            else if (GetComponentInChildren<AirFreshenerDispenser>()) data.intData = GetComponentInChildren<AirFreshenerDispenser>().remaining;
            else if (GetComponentInChildren<TrashBin>()) data.intData = GetComponentInChildren<TrashBin>().amount;

            return data;
        }
    }
}
