using MTAssets.EasyMinimapSystem;
using UnityEngine;
using static Example.Build;

namespace Example
{
    public partial class Prefabs
    {
        // The cars a player can own, one per model (Vehicles).
        public CarStatus[] playerCars;
    }

    public static partial class World
    {
        public static Transform town;
        public static CarStatus[] carLot;
        public static Seller carSeller, antiqueSeller;
        public static Antique antique;
        public static RandomPurchaseableSpawner dailyCrate;
        public static Trader florist, pharmacist, dealer;
        public static RobotNpc robot;
        public static Bartender coffeeBartender, beerBartender;
        public static Teleporter clubDoor, clubExit;
        public static Poker blackjack;
        public static BusStation stationBusStop, homeBusStop;
        public static Portal portal;
        public static CollectableGem[] gems;
        public static GleyTrafficSystem.VehicleComponent[] traffic;
    }

    /// <summary>
    /// The town between the station and the home, around (30, 0, 40): the bazaar (the florist,
    /// the pharmacy, the dealer whose drugs need illegal activities on, the daily discounted
    /// crate, the robot that buys carried goods, the café), the used-car lot, a private car seller
    /// and an antique seller; the night club's door, whose teleporter leads to the club hall far
    /// north (bar, blackjack table, the way out); and the shelters at the two bus stops.
    /// </summary>
    public static class Town
    {
        public static void Build(Prefabs p)
        {
            var town = World.town = Go("Town", null, 30, 0, 40).transform;
            Bazaar(p, town);
            Cars(p, town);
            NightClub(town);
            World.stationBusStop = Shelter(World.busStopStation);
            World.homeBusStop = Shelter(World.busStopHome);
            Portal(town);
            Gems(town);
            Traffic(town);
        }

        // A portal far north of the home: it grows as the player nears and says nothing of itself.
        static void Portal(Transform town)
        {
            var go = Go("Portal", town, new Vector3(40, 0, 50), 180);
            Parts.Volume(go, new Vector3(0, 1.5f, 0), new Vector3(2, 3, 0.6f));
            World.portal = go.Add<Portal>(pt => pt.pt = Go("Swirl", go.transform, 0, 1.5f, 0).Add<ParticleSystem>());
        }

        // Gems hidden about the town, collected by walking into them (the HUD counts them).
        static void Gems(Transform town)
        {
            var spots = new[] { new Vector3(-40, 0.6f, 20), new Vector3(40, 0.6f, 15), new Vector3(20, 0.6f, -50) };
            World.gems = new CollectableGem[spots.Length];
            for (int i = 0; i < spots.Length; i++)
            {
                var gem = Go("Gem " + (i + 1), town, spots[i]);
                Parts.Volume(gem, Vector3.zero, new Vector3(0.4f, 0.6f, 0.4f));
                Go("Model", gem.transform).Add<MeshRenderer>(r => r.sharedMaterial = new Material(new Shader()) { name = "Gem" });
                World.gems[i] = gem.Add<CollectableGem>();
            }
        }

        // The town's traffic: cars on its streets, which the density manager takes in.
        static void Traffic(Transform town)
        {
            var spots = new[] { (new Vector3(-30, 0, -5), 90f), (new Vector3(30, 0, 20), 270f) };
            World.traffic = new GleyTrafficSystem.VehicleComponent[spots.Length];
            for (int i = 0; i < spots.Length; i++)
            {
                var car = Go("Traffic Car " + (i + 1), town, spots[i].Item1, spots[i].Item2);
                Parts.Body(car, new Vector3(1.8f, 1.4f, 4.4f));
                World.traffic[i] = car.Add<GleyTrafficSystem.VehicleComponent>();
            }
        }

        // The stalls face south, toward the road from the station.
        static void Bazaar(Prefabs p, Transform town)
        {
            World.florist = People.Trader("Florist", town, new Vector3(-8, 0, 6), 180, p.items["Flowers"], 25, false);
            World.pharmacist = People.Trader("Pharmacist", town, new Vector3(-4, 0, 6), 180, p.items["Pills"], 20, false);
            World.dealer = People.Trader("Dealer", town, new Vector3(6, 0, 8), 180, p.items["Drug"], 30, true);
            World.dailyCrate = Go("Daily Crate", town, new Vector3(0, 0, 2), 180).Add<RandomPurchaseableSpawner>();
            World.robot = People.Robot(town, new Vector3(4, 0, -2));
            World.coffeeBartender = People.Bartender("Barista", town, new Vector3(-12, 0, -2), 90, true, 5);
        }

        // Cars listed for sale on the lot (F buys them), a car a private seller haggles over and an
        // antique its seller holds.
        static void Cars(Prefabs p, Transform town)
        {
            World.carLot = new[]
            {
                ForSale(p.playerCars[1], "Lot Coupe", town, new Vector3(-18, 0, -8), true),
                ForSale(p.playerCars[2], "Lot Pickup", town, new Vector3(-18, 0, -1), true),
            };
            World.carSeller = People.Seller("Car Seller", town, new Vector3(12, 0, -10), 180);
            World.carSeller.carForSale = ForSale(p.playerCars[2], "Seller Pickup", town, new Vector3(15, 0, -10), false);

            World.antiqueSeller = People.Seller("Antique Seller", town, new Vector3(10, 0, 4), 180);
            World.antique = Antique("Old Vase", 300, World.antiqueSeller.holdPositionReference);
            World.antiqueSeller.antiqueForSale = World.antique;
        }

        static CarStatus ForSale(CarStatus model, string name, Transform town, Vector3 position, bool purchaseable)
        {
            var car = Object.Instantiate(model, town);
            car.name = name;
            car.transform.localPosition = position;
            car.transform.localRotation = Quaternion.identity;
            car.purchaseable = purchaseable;
            car.save = true;
            return car;
        }

        /// <summary>
        /// An antique: carried by hand once owned, marked on the map, and its on-sale tag shows
        /// while it waits at a station's warehouse for buyers.
        /// </summary>
        static Antique Antique(string name, int price, Transform hold)
        {
            var go = Go(name, null, hold.position);
            go.Add<Rigidbody>(rb =>
            {
                rb.mass = 3;
                rb.isKinematic = true;
            });
            go.Add<BoxCollider>(c =>
            {
                c.center = new Vector3(0, 0.25f, 0);
                c.size = new Vector3(0.3f, 0.5f, 0.3f);
            });
            Go("Model", go.transform, 0, 0.25f, 0).Add<MeshRenderer>(r => r.sharedMaterial = new Material(new Shader()) { name = name });
            go.Add<Pickable>(pk =>
            {
                pk.pickableType = PickableType.Sellable;
                pk.pickableName = name;
            });
            Parts.Outline(go);
            var item = go.Add<MinimapItem>();
            item.enabled = false;
            var tag = Go("On Sale Tag", go.transform, 0, 0.7f, 0);
            tag.Add<MeshRenderer>(r => r.sharedMaterial = new Material(new Shader()) { name = "On Sale" });
            tag.SetActive(false);
            return go.Add<Antique>(a =>
            {
                a.price = price;
                a.minimapItem = item;
                a.onSaleVisualObject = tag;
            });
        }

        // The club's door in town leads (at night, for the entry fee) to its hall far north; the
        // hall's way out is free.
        static void NightClub(Transform town)
        {
            var club = Go("Night Club", town, new Vector3(0, 0, 16));
            Parts.Body(club, new Vector3(12, 4, 6), new Vector3(0, 0, 3));
            var hall = Go("Club Hall", town, new Vector3(0, 0, 120)).transform;
            var floor = Go("Dance Floor", hall, Vector3.zero, 0).transform;
            var outside = Go("Club Entrance", town, new Vector3(0, 0, 12), 180).transform;
            World.clubDoor = Door("Club Door", town, new Vector3(0, 0, 15.9f), floor, 50, true);
            World.clubExit = Door("Exit Door", hall, new Vector3(0, 0, -3), outside, 0, false);
            World.beerBartender = People.Bartender("Bartender", hall, new Vector3(-4, 0, 6), 180, false, 8);
            World.blackjack = Blackjack(hall, new Vector3(4, 0, 5));
        }

        static Teleporter Door(string name, Transform parent, Vector3 position, Transform to, int price, bool club)
        {
            var door = Go(name, parent, position);
            door.Add<BoxCollider>(c =>
            {
                c.center = new Vector3(0, 1.1f, 0);
                c.size = new Vector3(2, 2.2f, 0.2f);
            });
            return door.Add<Teleporter>(t =>
            {
                t.teleportTo = to;
                t.price = price;
                t.onlyNight = club;
                t.stopMusic = club;
            });
        }

        /// <summary>
        /// The blackjack table: the dealer's cards on the far side, the player's on the near
        /// side, the view from above the near edge; a deck of thirteen ranks (ace 1 or 11, faces 10).
        /// </summary>
        static Poker Blackjack(Transform hall, Vector3 position)
        {
            var table = Go("Blackjack Table", hall, position, 180);
            Parts.Body(table, new Vector3(1.8f, 0.9f, 1.1f));
            var ranks = new[] { "A", "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K" };
            var deck = new PokerCard[ranks.Length];
            for (int i = 0; i < ranks.Length; i++)
            {
                var card = Prefab("Card " + ranks[i]);
                card.Add<MeshRenderer>(r => r.sharedMaterial = new Material(new Shader()) { name = "Card " + ranks[i] });
                deck[i] = new PokerCard { name = ranks[i], visual = card, value = System.Math.Min(i + 1, 10) };
            }
            var view = Go("Camera Position", table.transform, new Vector3(0, 1.6f, -1.2f));
            view.transform.localRotation = Quaternion.Euler(40, 0, 0);
            return table.Add<Poker>(pk =>
            {
                pk.pokerCards = deck;
                pk.cameraPositionReference = view.transform;
                pk.playerCardPositionReference = Go("Player Cards", table.transform, 0, 0.92f, -0.25f).transform;
                pk.cashierCardPositionReference = Go("Dealer Cards", table.transform, 0, 0.92f, 0.25f).transform;
            });
        }

        // A bus shelter 2.5 m ahead of the stop: a rider steps off at the stop facing it.
        static BusStation Shelter(Transform stop)
        {
            var shelter = Go("Bus Shelter", stop, new Vector3(0, 0, 2.5f), 180);
            Parts.Body(shelter, new Vector3(3, 2.4f, 0.3f));
            return shelter.Add<BusStation>();
        }
    }
}
