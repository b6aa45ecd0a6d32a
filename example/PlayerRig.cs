using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using GleyTrafficSystem;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The player: a character controller walked and turned by the first-person controller and
    /// camera, the interaction controller, the minimap camera, the camera (tagged MainCamera) with
    /// the UI and photo cameras, the car camera, the hold points for carried things, the
    /// third-person body, and the equipment slots with the in-hand tools.
    /// </summary>
    public static class PlayerRig
    {
        public static void Build(Prefabs p)
        {
            var player = Go("Player", null, 0, 0, -15);
            player.tag = "Player";
            player.layer = LayerMask.NameToLayer("Player");
            player.Add<CharacterController>(c =>
            {
                c.center = new Vector3(0, 1, 0);
                c.height = 2;
                c.radius = 0.4f;
            });
            var aio = player.Add<SUPERCharacterAIO>();
            player.Add<Demo_FirstPersonController>();
            player.Add<Demo_FirstPersonCamera>();
            player.Add<MTAssets.EasyMinimapSystem.MinimapCamera>();

            var body = Go("Body", player.transform);
            body.Add<Animator>();
            body.Add<PlayerAnimator>();
            aio._3rdPersonCharacterAnimator = body.GetComponent<Animator>();

            var cameraObject = Go("Main Camera", player.transform, 0, 1.6f, 0);
            cameraObject.tag = "MainCamera";
            var camera = cameraObject.Add<Camera>();
            cameraObject.Add<UniversalAdditionalCameraData>();
            World.ui.UICamera = Go("UI Camera", cameraObject.transform).Add<Camera>();
            World.photoCamera.transform.SetParent(cameraObject.transform, false);
            World.photoCamera.transform.localPosition = Vector3.zero;

            var carCamera = Go("Car Camera");
            var carView = carCamera.Add<Camera>();
            carView.enabled = false;
            var follow = carCamera.Add<CameraFollow>();
            follow.playerCamera = camera;
            follow.carCamera = carView;
            carCamera.Add<ClampedCamera>();

            player.Add<PlayerPicking>(pp =>
            {
                pp.pickableHoldPositionTransform = Go("Pickable Hold", cameraObject.transform, 0, -0.25f, 0.9f).transform;
                pp.pumpHandHoldPositionTransform = Go("Pump Hand Hold", cameraObject.transform, 0.3f, -0.4f, 0.6f).transform;
            });

            Equipment(player, cameraObject.transform, p);

            World.player = aio;
            World.camera = camera;
        }

        // A slot per tool in Prefabs.toolSlots order: its in-hand model under the camera and its
        // backpack button; the hands button empties the hands.
        static void Equipment(GameObject player, Transform camera, Prefabs p)
        {
            var equipment = player.Add<PlayerEquipment>();
            var hands = Go("Hands", camera, 0.25f, -0.3f, 0.5f).transform;
            equipment.equipments = new global::Equipment[Prefabs.toolSlots.Length];
            for (int i = 0; i < Prefabs.toolSlots.Length; i++)
            {
                string name = Prefabs.toolSlots[i];
                equipment.equipments[i] = new global::Equipment
                {
                    name = name,
                    visualObject = Object.Instantiate(p.tools[name], hands),
                    selectButton = World.inventorySlots[i]
                };
                Wire(World.inventorySlots[i].onClick, equipment, nameof(PlayerEquipment.OnSelect), i);
            }
            Wire(World.inventoryHandsButton.onClick, equipment, nameof(PlayerEquipment.OnSelect), -1);
            equipment.nameText = World.inventoryNameText;
        }
    }
}
