using System;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using EPOOutline;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using static Example.Build;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// The building parts the player orders and places: one prefab per placeable kind, with its
    /// game components, colliders and a durability, registered with the building manager and
    /// offered in the shop by the same name. The kind builders below also dress the station's
    /// own furniture, which is the same thing without the building part.
    /// </summary>
    public static class Parts
    {
        public static void Build(Prefabs p)
        {
            var manager = Object.FindObjectOfType<BuildingManager>();

            // Station: forecourt, market and outdoor pieces.
            Part(p, manager, "Gas Pump", "Station", 800, go => GasPump(go, true, 2, StationCar.FuelType.Regular, StationCar.FuelType.MidGrade, StationCar.FuelType.Premium));
            Part(p, manager, "Electric Charger", "Station", 900, go => GasPump(go, true, 1, StationCar.FuelType.Electric));
            Part(p, manager, "Cash Register", "Station", 150, go => CashRegister(go));
            Part(p, manager, "Shelf", "Station", 100, go => Shelf(go, false));
            Part(p, manager, "Cooler Shelf", "Station", 250, go => Shelf(go, true));
            Part(p, manager, "Vending Machine", "Station", 400, go => VendingMachine(go));
            Part(p, manager, "Trash Bin", "Station", 30, go => TrashBin(go, p.trashBag));
            Part(p, manager, "Sign", "Station", 25, go => Sign(go));
            Part(p, manager, "Air Conditioner", "Station", 300, go => AirConditioner(go));
            Part(p, manager, "Solar Panel", "Station", 600, go => SolarPanel(go));
            Part(p, manager, "Security Camera", "Station", 150, go => SecurityCamera(go));
            Part(p, manager, "Sprinkler", "Station", 80, go => Sprinkler(go));
            Part(p, manager, "Bench", "Station", 60, go => Bench(go));
            Part(p, manager, "Arcade Machine", "Station", 350, go => ArcadeMachine(go));
            Part(p, manager, "Ceiling Lamp", "Station", 40, go => Lamp(go, 2.8f));
            Part(p, manager, "Street Lamp", "Station", 90, go => Lamp(go, 4.5f));
            Part(p, manager, "Spot Light", "Station", 35, go => Lamp(go, 0.6f));

            // Restroom.
            Part(p, manager, "Toilet", "Toilet", 120, go => Toilet(go));
            Part(p, manager, "Sink", "Toilet", 80, go => Sink(go));
            Part(p, manager, "Soap Dispenser", "Toilet", 40, go => Dispenser<SoapDispenser>(go, 100));
            Part(p, manager, "Paper Towel Dispenser", "Toilet", 40, go => Dispenser<PaperTowelDispenser>(go, 100));
            Part(p, manager, "Toilet Paper Dispenser", "Toilet", 40, go => Dispenser<ToiletPaperDispenser>(go, 100));
            Part(p, manager, "Air Freshener", "Toilet", 60, go => Dispenser<AirFreshenerDispenser>(go, 100));
            Part(p, manager, "Hand Dryer", "Toilet", 70, go => HandDryer(go));

            // Furniture.
            Part(p, manager, "Closet", "Others", 120, go => Body(go, new Vector3(1.2f, 2f, 0.6f)));
        }

        /// <summary>
        /// A part prefab named as its order: the kind's components, a durability, the building
        /// part (identifier and name = the order name) and its shop order.
        /// </summary>
        static void Part(Prefabs p, BuildingManager manager, string name, string category, float price, Action<GameObject> kind)
        {
            var go = Prefab(name);
            var part = go.Add<BuildingPart>();
            var settings = part.GetGeneralSettings;
            settings.Identifier = name;
            settings.Name = name;
            settings.Type = category;
            kind(go);
            go.Add<Durability>(d => d.durability = 100);

            p.parts[name] = part;
            manager.BuildingPartReferences.Add(part);
            p.partOrders.Add(new Order
            {
                name = name,
                icon = new Sprite { name = name },
                category = category,
                price = price,
                buildingPart = part,
                maxOrderCount = 5,
                addAmount = 1
            });
        }

        // ---- pieces ----

        /// <summary>A solid box standing on the object's origin (a child, so the object's own
        /// interactables answer for it).</summary>
        public static BoxCollider Body(GameObject go, Vector3 size, Vector3 offset = default(Vector3))
        {
            var body = Go("Body", go.transform);
            return body.Add<BoxCollider>(c =>
            {
                c.center = offset + new Vector3(0, size.y / 2, 0);
                c.size = size;
            });
        }

        /// <summary>A trigger volume that the player's view and placing rays pass through.</summary>
        public static BoxCollider Volume(GameObject go, Vector3 center, Vector3 size)
        {
            go.layer = LayerMask.NameToLayer("Ignore Raycast");
            return go.Add<BoxCollider>(c =>
            {
                c.isTrigger = true;
                c.center = center;
                c.size = size;
            });
        }

        public static TextMeshPro Text(string name, Transform parent, Vector3 position, float yaw = 0) =>
            Go(name, parent, position, yaw).Add<TextMeshPro>();

        public static Outlinable Outline(GameObject go) => go.Add<Outlinable>(o => o.enabled = false);

        /// <summary>
        /// A building the hammer repairs and upgrades: one object per level under "Levels", the
        /// current one shown. Station buildings are saved by position (manualSave).
        /// </summary>
        public static UpgradeablePump Upgradeable(GameObject go, string name, int levels, bool firstIsRepair, int repairPrice, int upgradePrice, bool manualSave)
        {
            var up = go.Add<UpgradeablePump>();
            up.upgradeName = name;
            up.firstIsRepair = firstIsRepair;
            up.repairPrice = repairPrice;
            up.upgradePrice = upgradePrice;
            up.manualSave = manualSave;
            up.buildingPartsToBreak = new BuildingPart[0];
            var looks = Go("Levels", go.transform).transform;
            up.pumpUpgrades = new PumpUpgrade[levels];
            for (int i = 0; i < levels; i++)
            {
                var level = Go("Level " + i, looks);
                level.SetActive(i == 0);
                up.pumpUpgrades[i] = new PumpUpgrade { enableObjects = new[] { level } };
            }
            return up;
        }

        // ---- kinds ----

        /// <summary>
        /// A fuel dispenser: locked (broken) or working look, one nozzle and info screen per side
        /// (side 0 faces local -z), a switch and its upgrades. It serves the nearest free pump
        /// slots of the station once unlocked.
        /// </summary>
        public static GasPump GasPump(GameObject go, bool unlocked, int sides, params StationCar.FuelType[] fuelTypes)
        {
            Body(go, new Vector3(0.8f, 1.8f, 0.5f));
            var gas = go.Add<GasPump>();
            gas.isUnlocked = unlocked;
            gas.unlockPrice = 200;
            gas.attachCount = sides;
            gas.fuelTypes = fuelTypes;
            gas.notUnlockedVisualObject = Go("Broken", go.transform);
            gas.unlockedVisualObject = Go("Working", go.transform);
            gas.notUnlockedVisualObject.SetActive(!unlocked);
            gas.unlockedVisualObject.SetActive(unlocked);
            gas.infoTexts = new TextMeshPro[sides];
            for (int i = 0; i < sides; i++)
            {
                float side = i == 0 ? -1 : 1;
                gas.infoTexts[i] = Text("Screen " + i, go.transform, new Vector3(0, 1.5f, 0.26f * side), side < 0 ? 180 : 0);
                var nozzle = Go("Nozzle " + i, go.transform, new Vector3(0.25f, 1.1f, 0.35f * side));
                nozzle.Add<BoxCollider>(c => c.size = new Vector3(0.2f, 0.3f, 0.2f));
                Outline(nozzle);
                nozzle.Add<PumpHand>();
            }
            go.Add<AudioSource>();
            go.Add<Disableable>(d => d.disabledText = Text("Disabled Text", go.transform, new Vector3(0, 1.9f, 0)));
            var up = Upgradeable(go, fuelTypes[0] == StationCar.FuelType.Electric ? "Charger" : "Pump", 3, false, 0, 400, false);
            up.firstPump = gas;
            return gas;
        }

        /// <summary>
        /// A checkout counter. The customer stands at the origin facing +z (line 0 is 0.4 m in
        /// front of it, the queue runs back along -z), the counter is ahead of them and the cashier
        /// behind it; the scanner is a trigger on the register's own object, at the counter's
        /// right end. Twelve grocery spots cover the largest basket (3 x shelf level 3).
        /// </summary>
        public static CashRegister CashRegister(GameObject go)
        {
            // The counter is on the Utility layer: the grocery ray (Default only) passes it and
            // finds the goods, which the plain physics lets fall through it to the floor.
            Body(go, new Vector3(1.6f, 1f, 0.8f), new Vector3(0, 0, 0.8f)).gameObject.layer = LayerMask.NameToLayer("Utility");
            Volume(go, new Vector3(0.6f, 1.1f, 0.8f), new Vector3(0.3f, 0.25f, 0.35f));
            var register = go.Add<CashRegister>();
            register.outlinable = Outline(go);
            register.priceText = Text("Price Text", go.transform, new Vector3(0, 1.5f, 0.8f), 180);
            register.beAwareText = Text("Notice Text", go.transform, new Vector3(0, 1.7f, 0.8f), 180);
            register.cameraPositionReference = Go("Camera Position", go.transform, new Vector3(0, 1.8f, 1.7f), 180).transform;
            register.cameraPositionReference.localRotation = Quaternion.Euler(50, 180, 0);
            register.cashierPositionReference = Go("Cashier Position", go.transform, new Vector3(0, 0, 1.6f), 180).transform;
            register.carryYReference = Go("Carry Height", go.transform, new Vector3(0, 1.2f, 0.8f)).transform;
            register.groceryObjectLayer = LayerMask.GetMask("Default");
            register.enterPositionsParent = Go("Grocery Points", go.transform).transform;
            // Two rows of six on the counter, clear of the scanner at its right end.
            for (int i = 0; i < 12; i++)
            {
                Go("Grocery Point " + i, register.enterPositionsParent, new Vector3(-0.7f + 0.15f * (i % 6), 1.1f, i < 6 ? 0.6f : 0.95f));
            }
            var lines = Go("Queue", go.transform).transform;
            register.groceryLines = new GroceryLine[4];
            for (int i = 0; i < register.groceryLines.Length; i++)
            {
                register.groceryLines[i] = new GroceryLine { waitPositionReference = Go("Line " + i, lines, new Vector3(0, 0, -0.4f - 1.2f * i)).transform };
            }
            go.Add<CollectMoney>();
            return register;
        }

        /// <summary>
        /// A shelf facing local +z: 18 display points on three boards, the spot customers stand
        /// at in front, its own upgrades (more of each product per level); a cooler has a door.
        /// </summary>
        public static Shelf Shelf(GameObject go, bool cooler)
        {
            Body(go, new Vector3(2f, 2f, 0.6f));
            var shelf = go.Add<Shelf>();
            shelf.isCooler = cooler;
            shelf.navmeshReference = Go("Customer Spot", go.transform, new Vector3(0, 0, 0.9f)).transform;
            var points = Go("Display", go.transform).transform;
            shelf.fakeVisualPoints = new Transform[18];
            for (int i = 0; i < shelf.fakeVisualPoints.Length; i++)
            {
                shelf.fakeVisualPoints[i] = Go("Point " + i, points, new Vector3(-0.8f + 0.32f * (i % 6), 0.4f + 0.6f * (i / 6), 0.1f)).transform;
            }
            if (cooler)
            {
                Go("Door", go.transform, 0, 1, 0.3f).Add<Animator>();
            }
            Outline(go);
            Upgradeable(go, cooler ? "Cooler" : "Shelf", 3, false, 0, 150, false);
            return shelf;
        }

        public static VendingMachine VendingMachine(GameObject go)
        {
            Body(go, new Vector3(1f, 2f, 0.8f));
            var machine = go.Add<VendingMachine>();
            machine.referencePosition = Go("Customer Spot", go.transform, new Vector3(0, 0, 1f), 180).transform;
            Upgradeable(go, "Vending Machine", 3, false, 0, 300, false);
            return machine;
        }

        public static TrashBin TrashBin(GameObject go, GameObject bag)
        {
            Body(go, new Vector3(0.5f, 0.9f, 0.5f));
            var bin = go.Add<TrashBin>(b => b.trashObject = bag);
            Upgradeable(go, "Trash Bin", 3, false, 0, 100, false);
            return bin;
        }

        public static Sign Sign(GameObject go)
        {
            Body(go, new Vector3(1f, 1.2f, 0.1f));
            return go.Add<Sign>(s => s.nameText = Text("Text", go.transform, new Vector3(0, 1f, -0.06f)));
        }

        public static AirConditioner AirConditioner(GameObject go)
        {
            Body(go, new Vector3(0.9f, 0.35f, 0.3f), new Vector3(0, 2.2f, 0));
            go.Add<Disableable>(d => d.disabledText = Text("Disabled Text", go.transform, new Vector3(0, 2.7f, 0.2f)));
            return go.Add<AirConditioner>();
        }

        public static SolarPanel SolarPanel(GameObject go)
        {
            Body(go, new Vector3(2f, 1.2f, 1.2f));
            var panel = go.Add<SolarPanel>();
            Upgradeable(go, "Solar Panel", 3, false, 0, 400, false);
            return panel;
        }

        public static SecurityCamera SecurityCamera(GameObject go)
        {
            Body(go, new Vector3(0.25f, 0.25f, 0.4f), new Vector3(0, 2.4f, 0));
            var camera = go.Add<SecurityCamera>();
            camera.cam = Go("Lens", go.transform, new Vector3(0, 2.5f, 0.2f)).Add<Camera>(c => c.enabled = false);
            camera.cam.transform.localRotation = Quaternion.Euler(25, 0, 0);
            camera.animator = Go("Head", go.transform, 0, 2.5f, 0).Add<Animator>();
            return camera;
        }

        public static Sprinkler Sprinkler(GameObject go)
        {
            Body(go, new Vector3(0.2f, 0.1f, 0.2f), new Vector3(0, 2.8f, 0));
            Go("Sound", go.transform, 0, 2.8f, 0).Add<AudioSource>();
            Go("Water", go.transform, 0, 2.8f, 0).Add<ParticleSystem>();
            return go.Add<Sprinkler>();
        }

        public static Bench Bench(GameObject go)
        {
            Body(go, new Vector3(1.6f, 0.5f, 0.5f));
            return go.Add<Bench>(b => b.referencePosition = Go("Seat", go.transform, new Vector3(0, 0.45f, 0)).transform);
        }

        public static ArcadeMachine ArcadeMachine(GameObject go)
        {
            Body(go, new Vector3(0.8f, 1.9f, 0.8f));
            var arcade = go.Add<ArcadeMachine>();
            arcade.referencePosition = Go("Player Spot", go.transform, new Vector3(0, 0, 0.9f), 180).transform;
            arcade.playingVisualObject = Go("Playing", go.transform);
            arcade.playingVisualObject.SetActive(false);
            return arcade;
        }

        /// <summary>A lamp that lights at night while the electricity bill is paid.</summary>
        public static AutoLight Lamp(GameObject go, float height)
        {
            Body(go, new Vector3(0.3f, height, 0.3f));
            Go("Light", go.transform, 0, height, 0).Add<Light>(l => l.intensity = 30);
            go.Add<global::Lamp>();
            return go.Add<AutoLight>(a => a.checkBill = true);
        }

        /// <summary>
        /// A toilet: the seat customers sit on, its dirt patch (cleaned with the plunger), the
        /// bad smell it gives off while dirty, and the plunger shown while cleaning.
        /// </summary>
        public static Toilet Toilet(GameObject go)
        {
            Body(go, new Vector3(0.5f, 0.8f, 0.7f));
            var toilet = go.Add<Toilet>();
            toilet.sitPosition = Go("Seat", go.transform, new Vector3(0, 0, 0.1f), 0).transform;
            toilet.badSmellParticle = Go("Bad Smell", go.transform, 0, 1, 0).Add<ParticleSystem>();
            toilet.plungerVisual = Go("Plunger", go.transform, 0, 0.5f, 0);
            toilet.plungerVisual.SetActive(false);
            var dirt = Go("Dirt", go.transform, 0, 0.45f, 0).Add<DecalProjector>();
            go.Add<Dirtyness>(d => d.dirts = new[] { new Dirt { projector = dirt } });
            return toilet;
        }

        public static Sink Sink(GameObject go)
        {
            Body(go, new Vector3(0.6f, 0.9f, 0.5f));
            Go("Water", go.transform, 0, 1.1f, 0.1f).Add<ParticleSystem>();
            return go.Add<Sink>(s => s.sitPosition = Go("Stand", go.transform, new Vector3(0, 0, 0.6f), 180).transform);
        }

        /// <summary>A wall dispenser: soap, paper towel, toilet paper or air freshener.</summary>
        public static T Dispenser<T>(GameObject go, int remaining) where T : Component
        {
            Body(go, new Vector3(0.25f, 0.3f, 0.12f), new Vector3(0, 1.1f, 0));
            var look = Go("Full", go.transform, 0, 1.25f, 0);
            Go("Spray", go.transform, 0, 1.4f, 0).Add<ParticleSystem>();
            var dispenser = go.Add<T>();
            switch (dispenser)
            {
                case SoapDispenser d: d.hasVisualObject = look; d.remaining = remaining; break;
                case PaperTowelDispenser d: d.hasVisualObject = look; d.remaining = remaining; break;
                case ToiletPaperDispenser d: d.hasVisualObject = look; d.remaining = remaining; break;
                case AirFreshenerDispenser d: d.hasVisualObject = look; d.remaining = remaining; break;
            }
            return dispenser;
        }

        public static HandDryer HandDryer(GameObject go)
        {
            Body(go, new Vector3(0.3f, 0.3f, 0.2f), new Vector3(0, 1.2f, 0));
            return go.Add<HandDryer>();
        }

        /// <summary>A wall television: E opens its panel (video url, play or stop, volume, sync).</summary>
        public static Television Television(GameObject go)
        {
            Body(go, new Vector3(1.2f, 0.7f, 0.1f), new Vector3(0, 1.2f, 0));
            go.Add<AudioSource>();
            go.Add<UnityEngine.Video.VideoPlayer>();
            return go.Add<Television>();
        }
    }
}
