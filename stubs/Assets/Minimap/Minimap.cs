// Stand-in for the MT Assets Easy Minimap System package, for what the game uses of it: the marker
// an object shows on the map (MinimapItem, switched by its enabled flag), the camera component
// that draws the map (MinimapCamera) and the map's controller with its target marker and
// full-screen map (GameController). Nothing is drawn; they hold their values.
using UnityEngine;

namespace MTAssets.EasyMinimapSystem
{
    public class MinimapItem : MonoBehaviour
    {
    }

    public class MinimapCamera : MonoBehaviour
    {
    }

    public class GameController : MonoBehaviour
    {
        public static GameController instance;

        /// <summary>
        /// The marker the game moves onto what it points the player to.
        /// </summary>
        public Transform marker;

        /// <summary>
        /// The full-screen map; the game treats it as a menu while it is active.
        /// </summary>
        public GameObject fullScreenMapObj;

        private void Awake()
        {
            instance = this;
        }
    }
}
