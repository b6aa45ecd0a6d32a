using System.Linq;
using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using Example;
using UnityEngine;
using UnityEngine.UI;

namespace Tests
{
    /// <summary>
    /// What the player does in the game scene: stand somewhere, look at something, press or hold a
    /// key, click a button. Every action goes through the game's own input handling.
    /// </summary>
    public static class Player
    {
        /// <summary>Puts the player on the ground at the point, as the game's teleports do.</summary>
        public static void Stand(Vector3 position)
        {
            var controller = World.player.GetComponent<CharacterController>();
            controller.enabled = false;
            World.player.transform.position = new Vector3(position.x, 0, position.z);
            controller.enabled = true;
        }

        /// <summary>Turns the body and the camera so the view goes through the point.</summary>
        public static void LookAt(Vector3 point)
        {
            var camera = Demo_FirstPersonCamera.instance;
            Vector3 eye = World.camera.transform.position;
            Vector3 d = point - eye;
            float yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            float pitch = -Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg;
            camera.m_CharacterTargetRot = Quaternion.Euler(0, yaw, 0);
            camera.m_CameraTargetRot = Quaternion.Euler(pitch, 0, 0);
            Host.Frame();
        }

        /// <summary>
        /// Stands at the distance from the object, on the side the player is on (or in front of it),
        /// and looks at the middle of its colliders.
        /// </summary>
        public static void Face(Component target, float distance = 1.5f)
        {
            Vector3 centre = Centre(target);
            Vector3 away = World.player.transform.position - centre;
            away.y = 0;
            if (away.sqrMagnitude < 0.01f) away = -target.transform.forward;
            Stand(centre + away.normalized * distance);
            LookAt(centre);
        }

        /// <summary>The middle of the object's colliders, or its position when it has none.</summary>
        public static Vector3 Centre(Component target)
        {
            var colliders = target.GetComponentsInChildren<Collider>().Where(c => c.enabled && !c.isTrigger).ToArray();
            if (colliders.Length == 0) colliders = target.GetComponentsInChildren<Collider>();
            if (colliders.Length == 0) return target.transform.position;
            var bounds = colliders[0].bounds;
            foreach (var c in colliders) bounds.Encapsulate(c.bounds);
            return bounds.center;
        }

        /// <summary>Presses the key for one frame and lets the game react.</summary>
        public static void Press(KeyCode key = KeyCode.E)
        {
            Host.Press(key);
            Host.Frame();
            Host.Frame();
        }

        /// <summary>Holds the key for the seconds, then lets go.</summary>
        public static void Hold(KeyCode key, float seconds)
        {
            Host.Hold(key);
            Host.Run(seconds);
            Host.Release(key);
            Host.Frame();
        }

        /// <summary>Faces the object and presses its interaction key.</summary>
        public static void Use(Component target, KeyCode key = KeyCode.E)
        {
            Face(target);
            Press(key);
        }

        /// <summary>Clicks the active button with that name, anywhere in the scene.</summary>
        public static void Click(string button) => Game.Click(Game.Button(button));

        public static void Click(Button button) => Game.Click(button);
    }
}
