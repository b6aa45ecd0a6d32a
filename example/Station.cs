using System.Collections.Generic;
using System.Linq;
using EPOOutline;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using static Example.Build;
using Object = UnityEngine.Object;

namespace Example
{
    public static partial class World
    {
        // The station's own pieces (scene furniture, not building parts).
        public static GasPump gasPump;
        public static PumpHand[] nozzles;
        public static UpgradeablePump pumpUpgradeable, roof, gasTank, market, wc;
        public static CashRegister register;
        public static CollectMoney till;
        public static Shelf shelf, cooler;
        public static TrashCan trashCan;
        public static Toilet toilet;
        public static Sink sink;
        public static SoapDispenser soapDispenser;
        public static PaperTowelDispenser paperTowelDispenser;
        public static ToiletPaperDispenser toiletPaperDispenser;
        public static AirFreshenerDispenser airFreshener;
        public static ClearingPoint washBay;
        public static AutoClearingPoint washTunnel;
        public static RepairingPoint repairBay;
        public static InflatePoint tyreBay;
        public static InflateTool inflateTool;
        public static StationSign stationSign;
        public static GameObject forSaleSign;
        public static HeatArea marketHeat, wcHeat;
        public static SmellArea wcSmell;
        public static List<Pickable> litter;
        public static ConvertToTrash[] trashPiles;
        public static Sellable[] junk;
        public static Cleanable[] dirt;
        public static Collider ground;
        public static Equippable hammer;
        public static GameObject canopyLights;
        public static Cat cat;
        public static Ladder ladder;
        public static Door restroomDoor;
        public static Door[] marketDoors;
        public static Cart cart;
        public static Television marketTv;
    }

    /// <summary>
    /// The station at the origin, which the player buys and runs: the forecourt (two pump islands,
    /// the dispenser on the first, the canopy, the fuel tank), the market with a register and
    /// stocked shelves, the restroom, the trash can, the service bays, the routes its cars and
    /// trucks drive, the spots its people use, and the litter, dirt and junk of a neglected
    /// station. Everything here is scene furniture, so nothing is a building part.
    /// </summary>
    public static class Station
    {
        // Lanes (z) of the pump slots: cars park facing +x at x = 0 on either side of an island.
        // Island A (z = -6) has the dispenser; island B (z = -14) waits for an ordered one.
        static readonly float[] lanes = { -8.5f, -3.5f, -16.5f, -11.5f };

        public static void Build(Prefabs p)
        {
            Ground();
            var root = Go("Station").transform;
            var station = World.station = root.gameObject.Add<StationManager>();
            station.stationName = "Roadside Station";
            station.purchaseable = true;
            station.buyPrice = 500;
            station.stationCustomerObjects = p.customers;
            station.stationPoliceObject = p.police;
            station.hireableWorkers = p.hireableWorkers;
            station.stationCars = p.stationCars;
            station.stationElectricCars = p.electricCars;
            station.trashCar = p.trashCar;
            station.fuelCar = p.fuelCar;

            var game = Object.FindObjectOfType<GameManager>();
            Spots(station, root, game);
            Forecourt(station, root);
            Market(p, root, game);
            Restroom(root, game);
            Bays(station, root);
            Trucks(station, root);
            Neglect(p, root);
            Cat(root);
            Ladder(root);
            Doors(root);
            Cart(root);
            World.marketTv = Parts.Television(Go("Television", root, new Vector3(-7.8f, 0, 17), 90));

            // The hammer the tutorial has the player pick up, by the market door; it saves itself.
            var hammer = World.hammer = Object.Instantiate(p.items["Hammer"], root).GetComponent<Equippable>();
            hammer.name = "Hammer";
            hammer.transform.localPosition = new Vector3(-1, 0, 7.5f);
            hammer.manualSave = true;
            Highlight(TutorialType.EquipHammer, hammer.gameObject);

            // The canopy's lights, switched on at night.
            var lights = World.canopyLights = Go("Canopy Lights", World.roof.transform, 0, 4.8f, 0);
            lights.Add<Light>();
            lights.SetActive(false);
            root.gameObject.Add<DayNightDisableObjects>().disableObjectsWhenDay = new[] { lights };

            // What the tutorial's station steps outline.
            Highlight(TutorialType.BuyStation, World.forSaleSign);
            Highlight(TutorialType.RepairMarket, World.market.gameObject);
            Highlight(TutorialType.RepairRoof, World.roof.gameObject);
            Highlight(TutorialType.RepairWC, World.wc.gameObject);
            Highlight(TutorialType.UpgradeWC, World.wc.gameObject);
            Highlight(TutorialType.RepairPump, World.gasPump.gameObject);
            Highlight(TutorialType.UpgradePump, World.gasPump.gameObject);
        }

        /// <summary>
        /// Gives a tutorial step the outline of the object it is about (the step switches it on
        /// while it runs); the restroom's also tells the tutorial whether it still needs upgrading.
        /// </summary>
        public static void Highlight(TutorialType type, GameObject go)
        {
            var step = Object.FindObjectOfType<TutorialManager>().tutorials?.FirstOrDefault(t => t.tutorialType == type);
            if (step != null && step.outlinable == null)
            {
                var outline = go.GetComponent<Outlinable>();
                step.outlinable = outline ? outline : Parts.Outline(go);
            }
        }

        /// <summary>The ground under everything: what parts are placed on.</summary>
        static void Ground()
        {
            var go = Go("Ground");
            go.layer = LayerMask.NameToLayer("Terrain");
            World.ground = go.Add<BoxCollider>(c =>
            {
                c.center = new Vector3(0, -0.55f, 0);
                c.size = new Vector3(600, 1, 600);
            });
        }

        /// <summary>
        /// Where cars, walk-ins and deliveries appear, where idle workers wait, the sale and
        /// station signs, the warehouse and the tutorial's arrival point.
        /// </summary>
        static void Spots(StationManager station, Transform root, GameManager game)
        {
            station.carSpawnPointReference = Go("Car Spawn", root, new Vector3(-60, 0, -20), 90).transform;
            station.customerSpawnPointReference = Go("Customer Spawn", root, new Vector3(-12, 0, 10), 90).transform;
            station.orderSpawnPointReference = Go("Delivery Spot", root, new Vector3(-4, 0, 7), 180).transform;
            station.pumperWaitPositionReference = Go("Pumper Wait", root, new Vector3(-3, 0, -6)).transform;
            station.cleanerWaitPositionReference = Go("Cleaner Wait", root, new Vector3(-9, 0, 7)).transform;
            station.washerWaitPositionReference = Go("Washer Wait", root, new Vector3(-25, 0, -5)).transform;
            station.repairManWaitPositionReference = Go("Repairman Wait", root, new Vector3(24, 0, -5)).transform;

            // The for-sale sign by the market door: holding E on it buys the station.
            var sale = World.forSaleSign = station.onSaleObject = Go("For Sale Sign", root, new Vector3(4, 0, 7), 180);
            Parts.Body(sale, new Vector3(1.2f, 2f, 0.15f));
            Parts.Text("Text", sale.transform, new Vector3(0, 1.5f, -0.1f)).text = "FOR SALE";

            // The pylon by the road: name and prices.
            var pylon = Go("Station Sign", root, new Vector3(-38, 0, -15));
            Parts.Body(pylon, new Vector3(1.2f, 4f, 0.5f));
            var sign = World.stationSign = pylon.Add<StationSign>();
            sign.nameTexts = new[] { Parts.Text("Name", pylon.transform, new Vector3(0, 3.6f, -0.3f)) };
            sign.priceTexts = new[] { Parts.Text("Fuel Price", pylon.transform, new Vector3(0, 2.9f, -0.3f)) };
            sign.electricPriceTexts = new[] { Parts.Text("Electric Price", pylon.transform, new Vector3(0, 2.3f, -0.3f)) };

            // The warehouse west of the market: goods sent there, and where buyers look at them.
            var warehouse = Go("Warehouse", root, new Vector3(-22, 0, 16));
            Parts.Body(warehouse, new Vector3(6, 0.1f, 6));
            game.warehouseItemPositionReference = Go("Item Spot", warehouse.transform, 0, 0.5f, 1).transform;
            station.warehouseCustomerPositionReference = Go("Warehouse Customer Spot", root, new Vector3(-22, 0, 12)).transform;

            var arrive = Go("Arrival", root);
            Parts.Volume(arrive, new Vector3(0, 1, 0), new Vector3(30, 2, 16));
            arrive.Add<TutorialCompletePoint>().type = TutorialType.ReachToStation;
            arrive.Add<TutorialCompletePoint>().type = TutorialType.GoStation;
        }

        /// <summary>
        /// The pump slots with their routes, the dispenser (locked until repaired with the
        /// hammer), the canopy over both islands and the fuel tank.
        /// </summary>
        static void Forecourt(StationManager station, Transform root)
        {
            var forecourt = Go("Forecourt", root).transform;

            var canopy = Go("Canopy", forecourt, new Vector3(0, 0, -10));
            var roof = World.roof = Parts.Upgradeable(canopy, "Roof", 3, true, 150, 400, true);
            foreach (var x in new[] { -6f, 6f })
            {
                foreach (var z in new[] { -4f, 4f })
                {
                    Parts.Body(canopy, new Vector3(0.4f, 5, 0.4f), new Vector3(x, 0, z));
                }
            }
            Parts.Body(canopy, new Vector3(16, 0.3f, 14), new Vector3(0, 5, 0));

            var dispenser = Go("Gas Pump", forecourt, new Vector3(0, 0, -6));
            var gas = World.gasPump = Parts.GasPump(dispenser, false, 2, StationCar.FuelType.Regular, StationCar.FuelType.MidGrade, StationCar.FuelType.Premium);
            World.pumpUpgradeable = dispenser.GetComponent<UpgradeablePump>();
            World.pumpUpgradeable.manualSave = true;
            World.nozzles = dispenser.GetComponentsInChildren<PumpHand>();

            var paths = Go("Routes", forecourt).transform;
            for (int i = 0; i < lanes.Length; i++)
            {
                float z = lanes[i];
                string name = "Pump " + (i + 1);
                station.pumps.Add(new Pump
                {
                    pointReference = Go(name, forecourt, new Vector3(0, 0, z), 90).transform,
                    enterPositionReferencesForCar = Path(name + " Enter", paths, P(-45, -20), P(-25, -17), P(-12, z)),
                    exitPositionReferencesForCar = Path(name + " Exit", paths, P(12, z), P(24, -17), P(40, -20), P(80, -20)),
                    washEnter = Path(name + " To Wash", paths, P(10, z), P(14, -15), P(4, -19), P(-14, -19), P(-20, -13)),
                    autoWashEnter = Path(name + " To Tunnel", paths, P(10, z), P(14, -15), P(4, -19), P(-24, -19), P(-30, -15)),
                    repairEnter = Path(name + " To Repair", paths, P(10, z), P(16, -14), P(20, -11)),
                    inflateEnter = Path(name + " To Tyres", paths, P(10, z), P(22, -15), P(28, -11)),
                    upgradeablePump = roof,
                    requiredLevel = 0
                });
            }
            station.skidVisualObjects = lanes.Select(z =>
            {
                var skid = Go("Skid Marks", forecourt, new Vector3(4, 0.01f, z));
                skid.SetActive(false);
                return skid;
            }).ToArray();

            // The underground tank's fill point by the road: its level, capacity upgrades and fuel
            // can refills.
            var tank = Go("Gas Tank", forecourt, new Vector3(10, 0, -18.8f));
            Parts.Body(tank, new Vector3(1.2f, 1, 1.2f));
            station.gasTankUpgradeable = World.gasTank = Parts.Upgradeable(tank, "Gas Tank", 4, false, 0, 600, true);
            World.gasTank.showFuel = true;
        }

        /// <summary>
        /// The market (x -8..8, z 10..20, door at (0, 10)): its building, the register by the door
        /// (the queue runs back toward the door), a shelf and a cooler stocked with groceries,
        /// its heat, the trash can outside and the walk-in and delivery spots.
        /// </summary>
        static void Market(Prefabs p, Transform root, GameManager game)
        {
            var building = Go("Market", root, new Vector3(0, 0, 15));
            game.marketUpgradeable = World.market = Parts.Upgradeable(building, "Market", 4, true, 150, 500, true);
            Walls(building, 8, 5, 1.5f, 3.5f);
            World.marketHeat = Area<HeatArea>(building, "Heat", new Vector3(15.6f, 3, 9.6f));
            World.marketHeat.saveName = "Market";

            var register = Go("Cash Register", root, new Vector3(3, 0, 13), 90);
            World.register = Parts.CashRegister(register);
            World.till = register.GetComponent<CollectMoney>();

            var groceries = p.groceries.Where(g => g.groceryName != "Drug").ToList();
            World.shelf = Shelf(root, "Shelf", new Vector3(-5, 0, 15), 90, false, groceries.Where(g => !g.isDrink));
            World.cooler = Shelf(root, "Cooler", new Vector3(0, 0, 19), 180, true, groceries.Where(g => g.isDrink));

            // The truck takes everything within 6 m of the can, so it stands 9 m from the delivery spot.
            var can = Go("Trash Can", root, new Vector3(-10, 0, 0));
            Parts.Body(can, new Vector3(0.6f, 0.9f, 0.6f));
            Parts.Volume(can, new Vector3(0, 1.05f, 0), new Vector3(0.6f, 0.3f, 0.6f));
            Parts.Outline(can);
            World.trashCan = can.Add<TrashCan>();
        }

        /// <summary>A scene shelf with two of each grocery given; saved by its position.</summary>
        static Shelf Shelf(Transform root, string name, Vector3 position, float yaw, bool cooler, IEnumerable<Shelf.GroceryData> groceries)
        {
            var go = Go(name, root, position, yaw);
            var shelf = Parts.Shelf(go, cooler);
            go.GetComponent<UpgradeablePump>().manualSave = true;
            foreach (var g in groceries.Take(4))
            {
                shelf.groceryObjects.Add(g.groceryName);
                shelf.groceryObjects.Add(g.groceryName);
            }
            return shelf;
        }

        /// <summary>
        /// The restroom (x 12..18, z 9..15, door at (15, 9)): toilet, sink and the four
        /// dispensers, part filled, with its smell and heat.
        /// </summary>
        static void Restroom(Transform root, GameManager game)
        {
            var building = Go("Restroom", root, new Vector3(15, 0, 12));
            game.wcUpgradeable = World.wc = Parts.Upgradeable(building, "WC", 4, true, 100, 300, true);
            Walls(building, 3, 3, 1, 3);
            World.wcSmell = Area<SmellArea>(building, "Smell", new Vector3(5.6f, 3, 5.6f));
            World.wcSmell.saveName = "WC";
            World.wcHeat = Area<HeatArea>(building, "Heat", new Vector3(5.6f, 3, 5.6f));
            World.wcHeat.saveName = "WC";

            World.toilet = Parts.Toilet(Go("Toilet", root, new Vector3(17, 0, 14.4f), 180));
            World.sink = Parts.Sink(Go("Sink", root, new Vector3(13, 0, 14.6f), 180));
            World.soapDispenser = Parts.Dispenser<SoapDispenser>(Go("Soap Dispenser", root, new Vector3(12.5f, 0, 14.85f), 180), 30);
            World.paperTowelDispenser = Parts.Dispenser<PaperTowelDispenser>(Go("Paper Towel Dispenser", root, new Vector3(13.6f, 0, 14.85f), 180), 30);
            World.toiletPaperDispenser = Parts.Dispenser<ToiletPaperDispenser>(Go("Toilet Paper Dispenser", root, new Vector3(17.85f, 0, 13.6f), 270), 30);
            World.airFreshener = Parts.Dispenser<AirFreshenerDispenser>(Go("Air Freshener", root, new Vector3(15.2f, 1, 14.85f), 180), 30);
        }

        /// <summary>
        /// The service bays, each with its building (repaired or built with the hammer), switch and
        /// the spot where the car waits facing north; served cars leave by the back lane (z = 2.5).
        /// </summary>
        static void Bays(StationManager station, Transform root)
        {
            var paths = Go("Service Routes", root).transform;

            var wash = Bay(root, "Car Wash", new Vector3(-20, 0, -5), 3, true, 300, 500, new Vector3(-2.2f, 0, 2));
            station.clearingPoints = new[]
            {
                World.washBay = new ClearingPoint
                {
                    upgradeablePump = wash.GetComponent<UpgradeablePump>(),
                    disableable = wash.GetComponent<Disableable>(),
                    positionReference = Go("Bay", wash.transform).transform
                }
            };
            station.washExit = Path("Wash Exit", paths, P(-20, 1), P(-14, 2.5f), P(34, 2.5f), P(40, -10), P(45, -20), P(80, -20));

            // The tunnel pulls the car from its entry to its exit while the brushes run.
            var tunnel = Bay(root, "Wash Tunnel", new Vector3(-30, 0, -5), 2, false, 0, 1500, new Vector3(-2.2f, 0, -4));
            Parts.Body(tunnel, new Vector3(3.4f, 0.3f, 8), new Vector3(0, 3.2f, 0));
            station.autoClearingPoints = new[]
            {
                World.washTunnel = new AutoClearingPoint
                {
                    upgradeablePump = tunnel.GetComponent<UpgradeablePump>(),
                    disableable = tunnel.GetComponent<Disableable>(),
                    requiredLevel = 1,
                    animator = Go("Brushes", tunnel.transform, 0, 1.5f, 0).Add<Animator>(),
                    audioSource = tunnel.Add<AudioSource>(),
                    positionReference = Go("Entry", tunnel.transform, 0, 0, -4).transform,
                    exitPositionReference = Go("Exit", tunnel.transform, 0, 0, 4).transform
                }
            };
            station.autoWashExit = Path("Tunnel Exit", paths, P(-29, 3), P(-14, 2.5f), P(34, 2.5f), P(40, -10), P(45, -20), P(80, -20));

            // The repair bay's lift raises the car while its tyres are fixed.
            var repair = Bay(root, "Repair Bay", new Vector3(20, 0, -5), 4, true, 400, 500, new Vector3(2.2f, 0, 2));
            station.repairingPoints = new[]
            {
                World.repairBay = new RepairingPoint
                {
                    upgradeablePump = repair.GetComponent<UpgradeablePump>(),
                    disableable = repair.GetComponent<Disableable>(),
                    positionReference = Go("Lift", repair.transform).transform
                }
            };
            station.repairExit = Path("Repair Exit", paths, P(20, 1), P(26, 2.5f), P(34, 2.5f), P(40, -10), P(45, -20), P(80, -20));

            // The tyre bay and its inflator (the hose is taken to the car's tyres).
            var bay = Go("Tyre Bay", root, new Vector3(28, 0, -5));
            var inflator = Go("Tyre Inflator", root, new Vector3(30.6f, 0, -5));
            Parts.Body(inflator, new Vector3(0.5f, 1.2f, 0.5f));
            inflator.Add<Disableable>(d => d.disabledText = Parts.Text("Disabled Text", inflator.transform, new Vector3(0, 1.4f, 0)));
            World.inflateTool = inflator.Add<InflateTool>();
            var hose = Go("Inflate Hose", inflator.transform, -0.3f, 1, 0);
            hose.Add<BoxCollider>(c => c.size = new Vector3(0.2f, 0.3f, 0.2f));
            hose.Add<InflateHand>();
            station.inflatePoints = new[]
            {
                World.tyreBay = new InflatePoint { inflateTool = World.inflateTool, positionReference = Go("Bay", bay.transform).transform }
            };
            station.inflateExit = Path("Tyre Exit", paths, P(28, 1), P(34, 2.5f), P(40, -10), P(45, -20), P(80, -20));
        }

        /// <summary>A service bay's building: upgrade levels, switch and control post.</summary>
        static GameObject Bay(Transform root, string name, Vector3 position, int levels, bool firstIsRepair, int repairPrice, int upgradePrice, Vector3 post)
        {
            var bay = Go(name, root, position);
            Parts.Body(bay, new Vector3(0.4f, 1.5f, 0.4f), post);
            Parts.Upgradeable(bay, name, levels, firstIsRepair, repairPrice, upgradePrice, true);
            bay.Add<Disableable>(d => d.disabledText = Parts.Text("Disabled Text", bay.transform, post + new Vector3(0, 1.8f, 0)));
            return bay;
        }

        /// <summary>
        /// The fuel and trash trucks come along the road and stop on its far side, the fuel truck
        /// across from the tank; they leave east.
        /// </summary>
        static void Trucks(StationManager station, Transform root)
        {
            var paths = Go("Truck Routes", root).transform;
            station.fuelCarEnter = Path("Fuel Truck Enter", paths, P(-40, -20), P(-20, -23.5f), P(8, -24));
            station.fuelCarExit = Path("Fuel Truck Exit", paths, P(22, -24), P(40, -21), P(80, -20));
            station.trashCarEnter = Path("Trash Truck Enter", paths, P(-40, -20), P(-25, -23.5f), P(-10, -24));
            station.trashCarExit = Path("Trash Truck Exit", paths, P(-2, -27), P(22, -27), P(40, -21), P(80, -20));
        }

        /// <summary>
        /// What a neglected station has lying about: litter, trash piles to clear, junk to sell
        /// and dirt on the floors.
        /// </summary>
        static void Neglect(Prefabs p, Transform root)
        {
            var litter = new[] { P(2, 6), P(-2, -0.5f), P(8, 5.5f), P(-14, 6), P(14, 7), P(-3, 13) };
            World.litter = new List<Pickable>();
            for (int i = 0; i < litter.Length && p.trash != null && p.trash.Length > 0; i++)
            {
                var t = Object.Instantiate(p.trash[i % p.trash.Length], root);
                t.transform.localPosition = litter[i] + Vector3.up * 0.1f;
                World.litter.Add(t.GetComponent<Pickable>());
            }

            World.trashPiles = new[] { P(6, 22), P(-16, 8) }.Select((at, i) =>
            {
                var pile = Go("Trash Pile " + (i + 1), root, at);
                Parts.Body(pile, new Vector3(1.5f, 0.6f, 1.5f));
                Parts.Outline(pile);
                for (int j = 0; j < 2 && p.trash != null && p.trash.Length > 0; j++)
                {
                    var t = Object.Instantiate(p.trash[j % p.trash.Length], pile.transform);
                    t.transform.localPosition = new Vector3(j - 0.5f, 0.8f, 0);
                    t.SetActive(false);
                }
                var convert = pile.Add<ConvertToTrash>();
                convert.uniqueName = "Station Trash Pile " + (i + 1);
                return convert;
            }).ToArray();

            World.junk = new[] { ("Old Tyre", P(-16, 12), 15), ("Broken Chair", P(10, 22), 10) }.Select(j =>
            {
                var go = Go(j.Item1, root, j.Item2);
                Parts.Body(go, new Vector3(0.7f, 0.7f, 0.7f));
                Parts.Outline(go);
                var sellable = go.Add<Sellable>();
                sellable.price = j.Item3;
                sellable.uniqueName = "Station Junk " + j.Item1;
                return sellable;
            }).ToArray();

            World.dirt = new[] { P(-2, 12), P(3, 17), P(-3, 1), P(14, 11) }.Select((at, i) =>
            {
                var go = Go("Dirt " + (i + 1), root, at + Vector3.up * 0.01f);
                Parts.Volume(go, new Vector3(0, 0.1f, 0), new Vector3(1, 0.2f, 1));
                go.Add<DecalProjector>();
                return go.Add<Cleanable>();
            }).ToArray();
        }

        /// <summary>
        /// The station's cat: sleeps at night, sits or lies about by day, gets hungry once the
        /// tutorial is done and eats the cat food held out to it; petted when fed.
        /// </summary>
        static void Cat(Transform root)
        {
            var go = Go("Cat", root, new Vector3(-4, 0, 25), 90);
            go.layer = LayerMask.NameToLayer("NPC");
            go.Add<BoxCollider>(c =>
            {
                c.center = new Vector3(0, 0.15f, 0);
                c.size = new Vector3(0.25f, 0.3f, 0.5f);
            });
            go.Add<UnityEngine.AI.NavMeshAgent>(a =>
            {
                a.speed = 1.2f;
                a.radius = 0.15f;
                a.height = 0.3f;
                a.stoppingDistance = 0.2f;
            });
            go.Add<Animator>();
            World.cat = go.Add<global::Cat>(c =>
            {
                c.catName = "Station Cat";
                c.wantItemNames = new List<string> { "Cat Food" };
            });
        }

        /// <summary>
        /// The ladder up the market's east wall: E with empty hands climbs it (faster with its
        /// upgrades) and sets the player on the roof.
        /// </summary>
        static void Ladder(Transform root)
        {
            var go = Go("Ladder", root, new Vector3(8.3f, 0, 12), 90);
            Parts.Body(go, new Vector3(0.6f, 3.8f, 0.1f));
            Parts.Upgradeable(go, "Ladder", 3, false, 0, 100, true);
            World.ladder = go.Add<global::Ladder>(l =>
            {
                l.lowerPoint = Go("Lower Point", go.transform, new Vector3(0, 1.6f, 0.5f)).transform;
                l.upperPoint = Go("Upper Point", go.transform, new Vector3(0, 4.4f, 0.3f), 180).transform;
                l.raycastPoint = Go("Roof Point", go.transform, new Vector3(0, 5, -1.5f)).transform;
            });
        }

        /// <summary>
        /// The doors, opening inward and shut by E too: the market's two leaves open by themselves
        /// for the people and the loaded player coming through; the restroom's stays shut while the
        /// toilet is in use.
        /// </summary>
        static void Doors(Transform root)
        {
            World.marketDoors = new[]
            {
                Door(Go("Market Door Left", root, new Vector3(-1.5f, 0, 10)), 1.5f, false),
                Door(Go("Market Door Right", root, new Vector3(1.5f, 0, 10), 180), 1.5f, true)
            };
            // Hinged at the post by the toilet, so a seated customer holds it.
            World.restroomDoor = Door(Go("Restroom Door", root, new Vector3(16, 0, 9), 180), 2, true);
        }

        // A leaf hinged at its frame's origin, reaching along the frame's +x; it is closed at rest
        // in the frame (reverse swings it the other way).
        static Door Door(GameObject frame, float width, bool reverse)
        {
            var go = Go("Leaf", frame.transform);
            go.Add<BoxCollider>(c =>
            {
                c.center = new Vector3(width / 2, 1.1f, 0);
                c.size = new Vector3(width, 2.2f, 0.1f);
            });
            var door = go.Add<global::Door>(d => d.reverse = reverse);
            go.Add<AutoDoor>();
            return door;
        }

        /// <summary>
        /// The cart parked by the market's west wall: held E drives it with the boxes beside it,
        /// held F sends the boxes beside it to the warehouse (and brings them back within 15 s).
        /// </summary>
        static void Cart(Transform root)
        {
            var go = Go("Cart", root, new Vector3(-11, 0, 16));
            go.Add<Rigidbody>(rb =>
            {
                rb.mass = 60;
                rb.isKinematic = true;
            });
            go.Add<BoxCollider>(c =>
            {
                c.center = new Vector3(0, 0.7f, 0);
                c.size = new Vector3(1.2f, 0.9f, 2.2f);
            });
            var front = new List<WheelCollider>();
            foreach (var (x, z) in new[] { (-0.55f, 0.8f), (0.55f, 0.8f), (-0.55f, -0.8f), (0.55f, -0.8f) })
            {
                var wheel = Go("Wheel", go.transform, x, 0.25f, z).Add<WheelCollider>(w => w.radius = 0.25f);
                if (z > 0) front.Add(wheel);
            }
            World.cart = go.Add<global::Cart>(c =>
            {
                c.sitPosition = Go("Seat", go.transform, 0, 1.6f, -0.3f).transform;
                c.centerOfMass = Go("Center Of Mass", go.transform, 0, 0.4f, 0).transform;
                c.steerWheels = front;
            });
            go.Add<CartSendToWarehouse>();
        }

        // ---- helpers ----

        static Vector3 P(float x, float z) => new Vector3(x, 0, z);

        /// <summary>
        /// Walls of a building centred on the object (half sizes hx, hz), the door gap (half width
        /// door) in the front (-z) wall, and a roof.
        /// </summary>
        static void Walls(GameObject building, float hx, float hz, float door, float height)
        {
            const float t = 0.2f;
            float side = (hx - door) / 2;
            Parts.Body(building, new Vector3(hx * 2, height, t), new Vector3(0, 0, hz));
            Parts.Body(building, new Vector3(t, height, hz * 2), new Vector3(-hx, 0, 0));
            Parts.Body(building, new Vector3(t, height, hz * 2), new Vector3(hx, 0, 0));
            Parts.Body(building, new Vector3(hx - door, height, t), new Vector3(-door - side, 0, -hz));
            Parts.Body(building, new Vector3(hx - door, height, t), new Vector3(door + side, 0, -hz));
            Parts.Body(building, new Vector3(hx * 2, t, hz * 2), new Vector3(0, height, 0));
        }

        /// <summary>A room-filling trigger area (heat or smell) inside a building.</summary>
        static T Area<T>(GameObject building, string name, Vector3 size) where T : Component
        {
            var go = Go(name, building.transform);
            Parts.Volume(go, new Vector3(0, size.y / 2, 0), size);
            return go.Add<T>();
        }
    }
}
