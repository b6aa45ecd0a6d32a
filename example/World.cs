using System.Collections.Generic;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using SUPERCharacter;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The prefabs (assets) that the game scene's builders make and hand to each other. Each part of
    /// the scene declares the prefabs it makes in its own file.
    /// </summary>
    public partial class Prefabs
    {
        /// <summary>The spawn objects of items (groceries, tools, decorations...), by order name.</summary>
        public Dictionary<string, GameObject> items = new Dictionary<string, GameObject>();

        /// <summary>Building parts the player can order and place, by order name.</summary>
        public Dictionary<string, BuildingPart> parts = new Dictionary<string, BuildingPart>();
    }

    /// <summary>
    /// The game scene's main objects, set while it is built, for the builders and the tests.
    /// </summary>
    public static partial class World
    {
        public static Prefabs prefabs;
        public static SUPERCharacterAIO player;
        public static Camera camera;
        public static StationManager station;
        public static UIManager ui;
    }
}
