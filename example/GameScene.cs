using UnityEngine;

namespace Example
{
    /// <summary>
    /// The "Test" scene, the game itself: the managers, the prefabs they spawn, the HUD and the
    /// tablet, the player, one station and the home. The parts are built in this order; references
    /// between them go through the Prefabs registry and World.
    /// </summary>
    public static class GameScene
    {
        public static void Build()
        {
            var p = World.prefabs = new Prefabs();
            Managers.Build();
            Items.Build(p);
            Parts.Build(p);
            People.Build(p);
            Vehicles.Build(p);
            Data.Build(p);
            Hud.Build(p);
            PlayerRig.Build(p);
            Station.Build(p);
            Home.Build(p);
            Town.Build(p);
            Managers.Wire(p);
        }
    }
}
