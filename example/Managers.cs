/*
 * Builds the game scene's manager objects under one Managers root and fills in the references that
 * some managers hold to components on sibling or child objects. Wire then hands GameManager and
 * VFXManager their prefabs. Build must run before Wire, because Wire finds both managers with
 * FindObjectOfType, which returns null when no such object exists, and the first field assignment
 * would then throw.
 */
using AtmosphericHeightFog;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;
using EasyBuildSystem.Features.Runtime.Buildings.Placer;
using GleyTrafficSystem;
using Unity.AI.Navigation;
using UnityEngine;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The game scene's managers, each on its own object under "Managers": the day clock, the
    /// building system, the Twitch chat client and the game's own managers. Their data (catalog,
    /// tutorials, upgrades...) comes from Data; their UI from Hud; the prefabs GameManager spawns are
    /// wired last.
    /// </summary>
    public static class Managers
    {
        public static void Build()
        {
            // Only the root's transform is kept, because every object below takes a transform as
            // its parent argument.
            var root = Go("Managers").transform;

            var sky = Go("Enviro", root);
            sky.Add<EnviroSkyMgr>();
            sky.Add<EnviroSky>();

            var building = Go("Building System", root);
            building.Add<BuildingManager>();
            building.Add<BuildingPlacer>();

            // GameManager keeps direct references to the NavMeshSurface and the HeightFogGlobal,
            // which sit on their own sibling objects rather than on the Game Manager object.
            var game = Go("Game Manager", root).Add<GameManager>();
            game.navMeshSurface = Go("Navmesh", root).Add<NavMeshSurface>();
            game.heightFogGlobal = Go("Height Fog", root).Add<HeightFogGlobal>();

            Go("Save Manager", root).Add<SaveManager>();
            var sound = Go("Sound Manager", root).Add<SoundManager>();
            // This gives three separate sources: the manager's own on its object, and the
            // interaction and ambiance sources on child objects of the Sound Manager.
            sound.audioSource = sound.gameObject.Add<AudioSource>();
            sound.interactionAudioSource = Go("Interaction Audio", sound.transform).Add<AudioSource>();
            sound.ambianceAudioSource = Go("Ambiance Audio", sound.transform).Add<AudioSource>();
            // Both ambient clips are new AudioClip objects that carry only a name.
            sound.dayAmbient = new AudioClip { name = "Day Ambient" };
            sound.nightAmbient = new AudioClip { name = "Night Ambient" };

            // From here on, each manager gets its own object and no references are set on it.
            Go("Tutorial Manager", root).Add<TutorialManager>();
            Go("Reputation Manager", root).Add<ReputationManager>();
            Go("Bank Manager", root).Add<BankManager>();
            Go("Bills Manager", root).Add<BillsManager>();
            Go("Event Manager", root).Add<EventManager>();
            Go("Mail Manager", root).Add<MailManager>();
            Go("Order Manager", root).Add<OrderManager>();
            Go("Price Manager", root).Add<PriceManager>();
            Go("Upgrade Manager", root).Add<UpgradeManager>();
            Go("Difficulty Manager", root).Add<DifficultyManager>();
            Go("Coin Manager", root).Add<CoinManager>();
            Go("Grocery Manager", root).Add<GroceryManager>();
            Go("Buyer Manager", root).Add<BuyerManager>();
            Go("Gallery Manager", root).Add<GalleryManager>();
            Go("VFX Manager", root).Add<VFXManager>();
            Go("Achievement Manager", root).Add<AchievementManager>();
            Go("Density Manager", root).Add<DensityManager>();
            Go("Main Thread", root).Add<MainThread>();
            Go("Performance Calculator", root).Add<PerformanceCalculator>();

            var irc = Go("Twitch", root).Add<ExampleIRCListener>();
            // The listener and the TwitchIRC client sit on two sibling objects, linked only
            // through this field.
            irc.IRC = Go("TwitchIRC", root).Add<TwitchIRC>();
        }

        /// <summary>Hands GameManager and the VFX manager the prefabs they spawn.</summary>
        public static void Wire(Prefabs p)
        {
            // FindObjectOfType returns the active GameManager, which is the one Build created.
            var game = Object.FindObjectOfType<GameManager>();
            game.happyEmote = p.happyEmote;
            game.loveEmote = p.loveEmote;
            game.grossEmote = p.grossEmote;
            game.sadEmote = p.sadEmote;
            game.cardboardBoxObject = p.box;
            game.cargoMan = p.cargoMan;
            game.thief = p.thief;
            game.money = p.money;
            game.fuelCan = p.fuelCan;
            game.cigarette = p.cigarette;
            game.fire = p.fire;
            // The star icons are new sprites that carry only a name rather than members of p.
            game.emptyStarIcon = new Sprite { name = "Empty Star" };
            game.filledStarIcon = new Sprite { name = "Filled Star" };

            var vfx = Object.FindObjectOfType<VFXManager>();
            vfx.poofEffect = p.poofEffect;
            vfx.breakEffect = p.breakEffect;
            vfx.hitEffect = p.hitEffect;
        }
    }
}
