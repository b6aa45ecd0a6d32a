using System.Collections.Generic;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using SUPERCharacter;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The prefabs (assets) that the game scene's builders make and hand to each other. The ones
    /// one part makes and another uses are declared here; each part declares the rest in its own
    /// file.
    /// </summary>
    public partial class Prefabs
    {
        // Items: the spawn objects of orderable items (groceries, tools, decorations...) by order name,
        // the tools the player can carry by name, and the props the managers spawn.
        public Dictionary<string, GameObject> items = new Dictionary<string, GameObject>();
        public Dictionary<string, GameObject> tools = new Dictionary<string, GameObject>();
        public GameObject box;
        public GameObject money;
        public GameObject fuelCan;
        public GameObject cigarette;
        public GameObject fire;
        public GameObject happyEmote, loveEmote, grossEmote, sadEmote;
        public GameObject poofEffect, breakEffect, hitEffect;

        // Parts: the building parts the player can order and place, by order name, and their orders.
        public Dictionary<string, BuildingPart> parts = new Dictionary<string, BuildingPart>();
        public List<Order> partOrders = new List<Order>();

        // People and vehicles.
        public GameObject[] customers;
        public GameObject police;
        public GameObject thief;
        public GameObject cargoMan;
        public HireableWorker[] hireableWorkers;
        public Buyer[] buyers;
        public VehicleForSpawn[] stationCars;
        public VehicleForSpawn[] electricCars;
        public GameObject fuelCar;
        public GameObject trashCar;
    }

    /// <summary>
    /// The game scene's main objects, set while it is built, for the builders and the tests. Each
    /// part may add its own in its own file.
    /// </summary>
    public static partial class World
    {
        public static Prefabs prefabs;
        public static SUPERCharacterAIO player;
        public static Camera camera;
        public static StationManager station;
        public static Bed bed;
        public static UIManager ui;
        public static Tablet tablet;
    }
}
