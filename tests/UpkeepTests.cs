/*
 * Drives the running game through simulated input to check upkeep rules: restroom visits and
 * refills, trash and the truck, mopping and junk, smell and room heat, fire, bills and bank loans.
 * Each fact opens the station or starts a new game, sets state directly on world objects and
 * managers, then acts as the player through the Player and Host helpers. It steps game time until
 * an expected state appears or a deadline passes. Experience and money are read before an action
 * and compared after it to check exact increments, and the sent-notification list is cleared per
 * fact so Sent sees only that fact's messages.
 */
using System.Linq;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;
using Example;
using Group3d.Notifications;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Tests
{
    /// <summary>Upkeep: restroom, trash, cleaning, smell and heat, fire, bills and loans (U1–U7).</summary>
    public class UpkeepTests : GameTest
    {
        /// <summary>
        /// The sent list is static and shared by every fact; xUnit builds a new instance per fact,
        /// so clearing it here keeps an earlier fact's notification from satisfying a later Sent
        /// check.
        /// </summary>
        public UpkeepTests() => Notifications.sent.Clear();

        /// <summary>
        /// Read fresh on each use, so a fact stores it before an action and compares after, for
        /// example exp + 2 after one trash drop.
        /// </summary>
        static int Exp => ReputationManager.instance.exp;

        /// <summary>The station open, with thieves off in the settings (loose boxes stay put).</summary>
        void Open()
        {
            // Written before the station opens, so thieves are already off once the world runs and
            // items put down at the spot are still there when the player reaches for them.
            PlayerPrefs.SetInt("Thief", 0);
            OpenStation();
        }

        // Where new things are put down for the player to pick up: open ground by the market.
        static readonly Vector3 spot = new Vector3(6, 0, 4);

        /// <summary>Puts a new tool or item down in the open and picks it up with E.</summary>
        static GameObject PickUp(GameObject prefab)
        {
            // One frame lets Unity run Start on the new object before the player presses E on it.
            var item = Object.Instantiate(prefab, spot, Quaternion.identity);
            Host.Frame();
            Player.Use(item.transform);
            return item;
        }

        /// <summary>Picks up a delivered box of the order, as the courier leaves them.</summary>
        static Box PickUpBox(string order, int amount)
        {
            // The box is built by hand: a Box component initialized with the order and unit count,
            // and a Pickable named after the order and typed Placeable so the player holds it like
            // a delivery.
            var go = Object.Instantiate(GameManager.instance.cardboardBoxObject, spot, Quaternion.identity);
            var box = go.AddComponent<Box>();
            box.Initialize(OrderManager.instance.GetOrder(order), amount);
            go.GetComponent<Pickable>().pickableName = order;
            go.GetComponent<Pickable>().pickableType = PickableType.Placeable;
            Host.Frame();
            Player.Use(box);
            return box;
        }

        /// <summary>Walks into the restroom and presses E on the fixture.</summary>
        static void UseInRestroom(Component fixture)
        {
            // The standing point is inside the restroom within reach of its fixtures;
            // EnterRestroom ends at the same point after passing the door.
            Player.Stand(new Vector3(15, 0, 11));
            Player.Use(fixture);
        }

        /// <summary>
        /// Places the named part with identity rotation and unit scale and returns the requested
        /// component from it, so a fact can act on the part directly.
        /// </summary>
        static T Place<T>(string part, Vector3 at) where T : Component =>
            BuildingManager.Instance.PlaceBuildingPart(World.prefabs.parts[part], at, Quaternion.identity, Vector3.one, false).GetComponent<T>();

        // ---- U1 restroom ----

        [Fact]
        public void CustomersUseTheToiletSinkAndDispensersAndMarkDownASmellyRestroom()
        {
            // Starting from a clean toilet and a known smell lets the later checks tell what the
            // customer's own visit changed.
            Open();
            World.toilet.dirtyness.SetAllClear();
            World.wcSmell.smell = 20;
            // Snapshot of every pickable before the visit, so only litter that appears afterwards
            // counts as the customer's.
            var litter = Pickable.pickables.ToList();
            // A walk-in, who needs the toilet.
            Vector3 door = World.station.customerSpawnPointReference.position;
            // A walk-in is a customer with no car, still ToBuying and within 2 units of the spawn
            // point, so the fact picks someone who has just arrived and forces them into ToPeeing.
            System.Func<StationCustomer, bool> walkIn = c => !c.stationCar && c.stationCustomerStatus == StationCustomerStatus.ToBuying && Vector3.Distance(c.transform.position, door) < 2;
            Assert.True(Host.RunUntil(() => StationCustomer.stationCustomers.Any(walkIn), 60));
            var customer = StationCustomer.stationCustomers.First(walkIn);
            customer.stationCustomerStatus = StationCustomerStatus.ToPeeing;
            Assert.True(Host.RunUntil(() => customer.stationCustomerStatus == StationCustomerStatus.Peeing, 40));
            Assert.Same(customer, World.toilet.customer);
            Assert.Same(World.wcSmell, customer.smellArea);
            // The customer's rating messages must include one of the two restroom complaints after
            // sitting on the toilet.
            var said = Build.Get<System.Collections.Generic.List<string>>(customer, "ratingMessages");
            Assert.Contains(said, m => m == "Toilet smell too bad!" || m == "There's shit in the toilet!");

            // Peeing is followed by Washing at the sink, and the toilet is freed once the customer
            // moves on; ToBuying then frees the sink too.
            Assert.True(Host.RunUntil(() => customer.stationCustomerStatus == StationCustomerStatus.Washing, 30));
            Assert.Same(customer, World.sink.customer);
            Assert.NotSame(customer, World.toilet.customer);
            Assert.True(Host.RunUntil(() => customer.stationCustomerStatus == StationCustomerStatus.ToBuying, 15));
            Assert.NotSame(customer, World.sink.customer);
            // The remaining counts of the three dispensers are summed, so any one of them being
            // drawn on by the visit can bring the total under 90.
            Assert.True(World.toiletPaperDispenser.remaining + World.soapDispenser.remaining + World.paperTowelDispenser.remaining < 90);
            // Used toilets get dirty, and customers leave litter about.
            Assert.True(Host.RunUntil(() => !World.toilet.dirtyness.AllClear() && Pickable.pickables.Any(p => p.pickableType == PickableType.Trash && !litter.Contains(p)), 60));
        }

        /// <summary>
        /// With the plunger held, pressing E on a dirty toilet shows the plunger on it, and 3.2 s
        /// of game time is enough for the cleaning to finish.
        /// </summary>
        [Fact]
        public void ThePlungerCleansADirtyToilet()
        {
            Open();
            World.toilet.dirtyness.SetAllDirty();
            PickUp(World.prefabs.items["Plunger"]);
            var plunger = PlayerEquipment.instance.GetCurrent();
            int exp = Exp;
            UseInRestroom(World.toilet);
            Assert.True(World.toilet.plungerVisual.activeSelf);
            Host.Run(3.2f);

            Assert.True(World.toilet.dirtyness.AllClear());
            Assert.False(World.toilet.plungerVisual.activeSelf);
            // One cleaning gives 2 experience and leaves the plunger at 99 durability.
            Assert.Equal(exp + 2, Exp);
            Assert.Equal(99, plunger.durability);

            // A toilet set to dirty over time gets dirty again on its own.
            World.toilet.dirtyness.dirtyOverTime = true;
            Assert.True(Host.RunUntil(() => !World.toilet.dirtyness.AllClear(), 15));
        }

        [Fact]
        public void DispensersAreRefilledWithTheirItemOrABoxOfIt()
        {
            Open();
            // An empty dispenser plus a held soap item: one use fills it to 100 and consumes the
            // soap.
            World.soapDispenser.remaining = 0;
            var soap = PickUp(World.prefabs.items["Soap"]);
            UseInRestroom(World.soapDispenser);
            // Unity destroys objects at the end of the frame, so one frame passes before the
            // item's destruction is checked.
            Host.Frame();
            Assert.Equal(100, World.soapDispenser.remaining);
            Assert.True(World.soapDispenser.hasVisualObject.activeSelf);
            // Unity's overloaded equality makes a destroyed object compare equal to null, which is
            // why == is used rather than Assert.Null.
            Assert.True(soap == null);
            Assert.Null(Pickable.current);

            // A box of 2 rolls: one refill takes one roll, leaving amount 1; the second refill
            // uses the last roll and the box is destroyed.
            var box = PickUpBox("Toilet Paper", 2);
            UseInRestroom(World.toiletPaperDispenser);
            Assert.Equal(100, World.toiletPaperDispenser.remaining);
            Assert.Equal(1, box.amount);
            // The box's last roll is its last refill.
            World.toiletPaperDispenser.remaining = 0;
            UseInRestroom(World.toiletPaperDispenser);
            Host.Frame();
            Assert.Equal(100, World.toiletPaperDispenser.remaining);
            Assert.True(box == null);

            // The air freshener takes what is left in a spray can, which is used up.
            PickUp(World.prefabs.items["Fragrance Spray"]);
            var spray = PlayerEquipment.instance.GetCurrent();
            // 64.5 durability on the can becomes a freshener level of 64, so only the whole part
            // is transferred, and the emptied can is hidden and no longer held.
            spray.durability = 64.5f;
            UseInRestroom(World.airFreshener);
            Assert.Equal(64, World.airFreshener.remaining);
            Assert.False(spray.gameObject.activeSelf);
            Assert.Null(PlayerEquipment.instance.GetCurrent());
        }

        [Fact]
        public void TheToiletAndDispensersRefuseTheWrongToolOrItem()
        {
            // No tool is held here, so 3.2 s of pressing on the dirty toilet must leave it dirty.
            Open();
            World.toilet.dirtyness.SetAllDirty();
            UseInRestroom(World.toilet);
            Host.Run(3.2f);
            Assert.False(World.toilet.dirtyness.AllClear());

            World.soapDispenser.remaining = 0;
            // Toilet paper is refused by the soap dispenser: the count stays 0 and the paper stays
            // in hand, ready for the next check.
            var paper = PickUp(World.prefabs.items["Toilet Paper"]);
            UseInRestroom(World.soapDispenser);
            Assert.Equal(0, World.soapDispenser.remaining);
            Assert.Same(paper.GetComponent<Pickable>(), Pickable.current);

            // A full dispenser keeps the refill.
            World.toiletPaperDispenser.remaining = 100;
            // The toilet paper dispenser is full, so the held roll is not used and still exists
            // afterwards.
            UseInRestroom(World.toiletPaperDispenser);
            Assert.Equal(100, World.toiletPaperDispenser.remaining);
            Assert.True(paper != null);
        }

        // ---- U2 trash ----

        /// <summary>
        /// Charges a full throw (20 m/s along the view) aimed so the item flies into the point,
        /// and lets go.
        /// </summary>
        static void Throw(Vector3 target)
        {
            // Holding the mouse button for 1.2 s charges the throw to full before aiming.
            Host.Hold(KeyCode.Mouse0);
            Host.Run(1.2f);
            // The aim is solved three times, each from where the held item now is, because turning
            // the view moves the item and with it the launch point.
            for (int i = 0; i < 3; i++)
            {
                Vector3 from = Pickable.current.transform.position, d = target - from;
                // v is the launch speed, g the downward gravity, and x the horizontal distance to
                // the target; d.y is the height the item must rise or fall.
                float v = 20, g = -Physics.gravity.y, x = new Vector2(d.x, d.z).magnitude;
                // Lower root of the projectile angle equation tan θ = (v² − √(v⁴ − g(gx² + 2yv²)))
                // / (gx); for example with x = 9, y = 0.6 and g = 9.81 this gives tan θ ≈ 0.18, a
                // pitch of about 10°.
                float pitch = System.MathF.Atan((v * v - Mathf.Sqrt(v * v * v * v - g * (g * x * x + 2 * d.y * v * v))) / (g * x));
                Vector3 flat = new Vector3(d.x, 0, d.z).normalized;
                // Looking at a point one unit from the camera along that pitch and heading points
                // the throw along the solved direction.
                Player.LookAt(World.camera.transform.position + flat * Mathf.Cos(pitch) + Vector3.up * Mathf.Sin(pitch));
            }
            // Releasing the button throws, and one second of flight lets the item land before
            // positions are checked.
            Host.Release(KeyCode.Mouse0);
            Host.Run(1);
        }

        [Fact]
        public void TrashDroppedOrThrownIntoTheCanGivesExpAndAThrowRecord()
        {
            Open();
            var can = World.trashCan;
            int exp = Exp;
            // Carrying the first litter item to the can and pressing E drops it in, worth 2
            // experience.
            Player.Use(World.litter[0]);
            Player.Use(can);
            Host.Run(1);
            Assert.Null(Pickable.current);
            Assert.True(Vector3.Distance(World.litter[0].transform.position, can.transform.position) < 1);
            Assert.Equal(exp + 2, Exp);

            Player.Use(World.litter[1]);
            // The second item is thrown from 9 units east, aimed 0.6 above the can's centre, and
            // landing in it gives another 2 experience and a new throw record.
            Player.Stand(can.transform.position + new Vector3(9, 0, 0));
            Throw(Player.Centre(can) + Vector3.up * 0.6f);
            Assert.True(Vector3.Distance(World.litter[1].transform.position, can.transform.position) < 1);
            Assert.Equal(exp + 4, Exp);
            Assert.True(Sent("New Records"));
        }

        [Fact]
        public void ETheCanCallsTheTrashTruckAndHoldingEOnItEmptiesTheCan()
        {
            Open();
            var can = World.trashCan;
            var litter = World.litter.Take(2).ToList();
            // Two litter items are moved next to the can, so the truck's visit must clear them.
            foreach (var l in litter) l.transform.position = can.transform.position + new Vector3(1, 0, 1);
            // A box left at the delivery spot is not the truck's to take.
            var box = Object.Instantiate(GameManager.instance.cardboardBoxObject, World.station.orderSpawnPointReference.position, Quaternion.identity);
            Host.RunUntil(() => Time.time > 61, 60); // the can calls once a minute from the start
            Player.Face(can);
            // A 1.2 s hold on the can calls the truck, once a minute has passed since the start.
            Player.Hold(KeyCode.E, 1.2f);
            Assert.True(Sent("Trash Car On The Way"));

            // The truck is waited for until it stands Idle at the station, then a 2 s hold on it
            // empties the can.
            Assert.True(Host.RunUntil(() => TrashCar.instance && TrashCar.instance.carStatus == Car.CarStatus.Idle, 60));
            Assert.True(Sent("Trash Car Reached To Station"));
            var truck = TrashCar.instance;
            int exp = Exp;
            Player.Face(truck, 2.5f);
            Player.Hold(KeyCode.E, 2);

            Assert.True(Sent("Trash Can Cleared"));
            // The litter by the can is deactivated, the box at the delivery spot stays active, the
            // emptying gives 2 experience, and the truck sets off with Exiting.
            Assert.All(litter, l => Assert.False(l.gameObject.activeSelf));
            Assert.True(box.activeSelf);
            Assert.Equal(exp + 2, Exp);
            Assert.Equal(Car.CarStatus.Exiting, truck.carStatus);
        }

        [Fact]
        public void TheTruckIsCalledOnlyByAFullHoldOnceAMinuteAndABinRefusesATrashBag()
        {
            Open();
            Host.RunUntil(() => Time.time > 61, 60);
            Player.Face(World.trashCan);
            // A single press rather than a hold must not call the truck.
            Player.Press(KeyCode.E);
            Host.Run(1);
            Assert.False(Sent("Trash Car On The Way"));

            // Two full holds in a row send the call only once and do not report a call already in
            // progress.
            Player.Hold(KeyCode.E, 1.2f);
            Player.Hold(KeyCode.E, 1.2f);
            Assert.Single(Notifications.sent, n => n.text == "Trash Car On The Way");
            Assert.False(Sent("Already In Progress"));

            // A trash bag cannot go into a bin: its amount stays 0 and the bag stays in hand.
            var bin = Place<TrashBin>("Trash Bin", new Vector3(6, 0, 7));
            var bag = PickUp(World.prefabs.trashBag).GetComponent<Pickable>();
            Player.Use(bin);
            Assert.Equal(0, bin.amount);
            Assert.Same(bag, Pickable.current);
        }

        [Fact]
        public void ATrashBinFillsWithItemsAndHoldingEMakesATrashBag()
        {
            Open();
            var bin = Place<TrashBin>("Trash Bin", new Vector3(6, 0, 7));
            // One frame lets the newly placed bin initialize before its amount is set.
            Host.Frame();
            // One short of full, so the single item brings the bin to maxAmount, asserted as 15,
            // and the item is destroyed for 2 experience.
            bin.amount = bin.maxAmount - 1;
            int exp = Exp;
            var item = World.litter[0];
            Player.Use(item);
            Player.Use(bin);
            Host.Frame();
            Assert.True(item == null);
            Assert.Equal(15, bin.amount);
            Assert.Equal(exp + 2, Exp);

            Player.Face(bin);
            // A 1.2 s hold on the bin empties it and leaves exactly one Trash Bag within 3 units
            // of it.
            Player.Hold(KeyCode.E, 1.2f);
            Assert.Equal(0, bin.amount);
            var bag = Object.FindObjectsOfType<Pickable>().Single(p => p.pickableName == "Trash Bag");
            Assert.True(Vector3.Distance(bag.transform.position, bin.transform.position) < 3);
        }

        // ---- U3 cleaning ----

        [Fact]
        public void TheMopCleansADirtSpot()
        {
            Open();
            var dirt = World.dirt[2];
            // 1.1 s is run both before dirtyCount is read and after the spot is gone, so the
            // station's count has time to catch up before each check.
            Host.Run(1.1f);
            int dirty = World.station.dirtyCount;
            PickUp(World.prefabs.items["Mop"]);
            // The player stands 1.5 units south of the spot and looks ahead and upward past it
            // while the mop button is held.
            Player.Stand(dirt.transform.position - Vector3.forward * 1.5f);
            Player.LookAt(dirt.transform.position + Vector3.forward * 1.5f + Vector3.up * 1.6f);
            Host.Hold(KeyCode.Mouse0);
            Assert.True(Host.RunUntil(() => !dirt.gameObject.activeSelf, 5));
            Host.Release(KeyCode.Mouse0);
            Host.Run(1.1f);

            // Removing one spot lowers the station's count by exactly one.
            Assert.Equal(dirty - 1, World.station.dirtyCount);

            // A spot without a decal shrinks away instead, and is put by at its full size for
            // when it comes back.
            var spot = World.dirt[1];
            // Without a DecalProjector the spot takes the shrinking path; after it is deactivated
            // its scale is back at one.
            Object.Destroy(spot.GetComponent<DecalProjector>());
            Player.Stand(spot.transform.position - Vector3.forward * 1.5f);
            Player.LookAt(spot.transform.position + Vector3.forward * 1.5f + Vector3.up * 1.6f);
            Host.Hold(KeyCode.Mouse0);
            Assert.True(Host.RunUntil(() => !spot.gameObject.activeSelf, 5));
            Host.Release(KeyCode.Mouse0);
            Assert.Equal(Vector3.one, spot.transform.localScale);
        }

        [Fact]
        public void HoldingEOnAJunkPileClearsItAndLeavesItsTrash()
        {
            Open();
            var pile = World.trashPiles[0];
            // Children are collected including inactive ones, since the pile's trash is hidden
            // until the pile is cleared.
            var trash = pile.GetComponentsInChildren<Pickable>(true);
            int exp = Exp;
            Player.Face(pile);
            Player.Hold(KeyCode.E, 1.5f);

            Assert.False(pile.gameObject.activeSelf);
            // Clearing a pile gives 3 experience and activates both of its trash items.
            Assert.Equal(exp + 3, Exp);
            Assert.Equal(2, trash.Length);
            Assert.All(trash, t => Assert.True(t.gameObject.activeInHierarchy));
        }

        [Fact]
        public void HoldingEOnJunkSellsIt()
        {
            Open();
            var junk = World.junk[0];
            // Selling the old tyre adds 15 to 100 money, destroys it and records a saved key for
            // it.
            Money = 100;
            Player.Face(junk);
            Player.Hold(KeyCode.E, 1.5f);

            Assert.True(junk == null);
            Assert.Equal(100 + 15, Money);
            Assert.True(ES3.KeyExists("Station Junk Old Tyre"));
        }

        // ---- U4 smell and heat ----

        /// <summary>Walks in through the restroom door.</summary>
        static void EnterRestroom()
        {
            // The player stands outside the door and then inside, with 0.2 s after each move, so
            // the walk through the doorway registers with the restroom's areas.
            Player.Stand(new Vector3(15, 0, 6));
            Host.Run(0.2f);
            Player.Stand(new Vector3(15, 0, 11));
            Player.LookAt(new Vector3(15, 1.6f, 14));
            Host.Run(0.2f);
        }

        [Fact]
        public void SmellDrainsAndIsFreshenedWhileRoomHeatFollowsTheNightAirConditionersAndTheBill()
        {
            Open();
            var smell = World.wcSmell;
            var heat = World.wcHeat;
            // Smell 30 and a single charge in the freshener: after one spray of 10 it is empty and
            // must stop spraying.
            smell.smell = 30;
            World.airFreshener.remaining = 1;
            float start = Time.time;
            // The room's heat is worked out every 30 s: by day about 20.
            Assert.True(Host.RunUntil(() => Time.time > 31, 40));
            // Each reading waits for the next 30 s tick and checks a range rather than an exact
            // value.
            Assert.InRange(heat.heat, 15, 25);

            // A cold snap at night: about 0.
            EnviroSkyMgr.instance.SetTimeOfDay(21);
            // At 21:00 with the cold event, the room's heat falls into −5 to 5.
            EventManager.instance.OnEvent(EventManager.EventType.ExtremeColdness);
            Assert.True(Host.RunUntil(() => Time.time > 61, 40));
            Assert.InRange(heat.heat, -5, 5);

            // Three air conditioners warm a cold room by 5 each...
            foreach (float x in new[] { 13f, 15f, 17f }) Place<AirConditioner>("Air Conditioner", new Vector3(x, 0, 14.6f));
            Assert.True(Host.RunUntil(() => Time.time > 91, 40));
            // Three conditioners at 5 each lift the cold room from about 0 to about 15, inside 10
            // to 20.
            Assert.InRange(heat.heat, 10, 20);

            // ...but not while the electricity bill is unpaid.
            BillsManager.instance.OnBill(BillsManager.BillType.Electric, 20);
            // The spray can is picked up now for the last step, and the freshener's particles are
            // stopped so isPlaying shows whether it sprays again.
            PickUp(World.prefabs.items["Fragrance Spray"]);
            var spray = World.airFreshener.GetComponentInChildren<ParticleSystem>();
            spray.Stop();
            Assert.True(Host.RunUntil(() => Time.time > 121, 40));
            Assert.InRange(heat.heat, -5, 5);

            // The smell drained slowly, and the air freshener added 10 with its last charge, then
            // nothing: empty, it no longer sprays.
            Assert.Equal(30 + 10 - 0.02f * (Time.time - start), smell.smell, 1);
            Assert.Equal(0, World.airFreshener.remaining);
            Assert.False(spray.isPlaying);
            EnterRestroom();
            // Once inside, the restroom is the current smell area and both the smell and the cold
            // warnings are sent.
            Assert.Same(smell, SmellArea.current);
            Assert.True(Sent("This Place Smells Bad"));
            Assert.True(Sent("This place is very cold"));

            // The spray can freshens the room the player is in.
            float before = smell.smell;
            Host.Hold(KeyCode.Mouse0);
            Host.Run(1);
            Host.Release(KeyCode.Mouse0);
            // One second of spraying adds about 10 to the room's smell, and the smell slider shows
            // the same value.
            Assert.InRange(smell.smell - before, 9, 11);
            Assert.Equal(smell.smell, World.ui.smellSlider.value, 1);
        }

        // ---- U5 fire ----

        // Open ground east of the restroom, clear of the station's volumes and routes.
        static readonly Vector3 yard = new Vector3(25, 0, 12);

        [Fact]
        public void DroppedCigarettesMayStartAFireThatBreaksNearbyParts()
        {
            Open();
            // The bench starts at durability 8, so two wears of 5 break it.
            var bench = Place<Durability>("Bench", yard);
            bench.durability = 8;
            // Customers finished their cigarettes around it.
            var cigarettes = Enumerable.Range(0, 10).Select(i => Object.Instantiate(GameManager.instance.cigarette,
                yard + Quaternion.Euler(0, i * 36, 0) * Vector3.forward * 2, Quaternion.identity)).ToList();

            // Each either starts a fire in its place or goes out within 30 s.
            Host.Run(30);
            var fires = Object.FindObjectsOfType<Fire>();
            Assert.NotEmpty(fires);
            // Each fire replaces a cigarette, so the number of destroyed cigarettes must equal the
            // number of fires, and no surviving cigarette has a fire within 0.5 of it.
            Assert.Equal(10 - cigarettes.Count(c => c != null), fires.Length);
            Assert.All(cigarettes.Where(c => c != null), c => Assert.Null(Fire.GetNearest(c.transform.position, 0.5f, 0)));

            // Growing fires wear the bench 5 at a time until it breaks.
            Assert.True(Host.RunUntil(() => bench == null, 20));
        }

        [Fact]
        public void TheHoseOrASprinklerPutsOutAFire()
        {
            Open();
            var hosed = Object.Instantiate(GameManager.instance.fire, yard, Quaternion.identity).GetComponent<Fire>();
            // The second fire sits 45 units away, so the hose and the sprinkler each reach only
            // their own fire.
            var far = yard + new Vector3(0, 0, 45);
            var sprinkled = Object.Instantiate(GameManager.instance.fire, far + new Vector3(2, 0, 0), Quaternion.identity).GetComponent<Fire>();
            PickUp(World.prefabs.items["Hose"]);
            Host.Run(5);
            // Water usage is read after the hose is in hand, so the later rise comes from
            // spraying.
            float water = BillsManager.instance.waterUsage;

            // The player stands 4 units south of the fire and aims one unit above it while holding
            // the button.
            Player.Stand(yard - new Vector3(0, 0, 4));
            Player.LookAt(yard + Vector3.up);
            Host.Hold(KeyCode.Mouse0);
            Assert.True(Host.RunUntil(() => hosed == null, 10));
            Host.Release(KeyCode.Mouse0);
            Assert.True(BillsManager.instance.waterUsage > water);

            // A sprinkler placed 2 units from the far fire must put it out within 10 s.
            Place<Sprinkler>("Sprinkler", far);
            Assert.True(Host.RunUntil(() => sprinkled == null, 10));
        }

        // ---- U6 bills ----

        /// <summary>Runs the clock past midnight.</summary>
        static void PassADay()
        {
            // Setting the clock to 23:99 and waiting up to 5 s makes the day counter roll over
            // once.
            int day = EnviroSkyMgr.instance.GetCurrentDay();
            EnviroSkyMgr.instance.SetTimeOfDay(23.99f);
            Assert.True(Host.RunUntil(() => EnviroSkyMgr.instance.GetCurrentDay() > day, 5));
        }

        [Fact]
        public void UsageAccruesDailyABillComesEveryFourDaysAndSolarPanelsCutIt()
        {
            Open();
            var bills = BillsManager.instance;
            PassADay();
            // The coolers, registers and the rest use electricity; the toilet 3.5 and the sink 6 water.
            float daily = bills.electricUsage;
            Assert.True(daily > 0);
            // One day adds 3.5 water for the toilet plus 6 for the sink, 9.5 in all.
            Assert.Equal(9.5f, bills.waterUsage);
            PassADay();
            Assert.Equal(2 * daily, bills.electricUsage, 3);
            // After two days the electric usage has doubled and no bill exists yet.
            Assert.Empty(BillsManager.bills);

            // The next day brings the bills, electric first, then water.
            PassADay();
            Assert.True(Sent("New bill arrived"));
            Assert.Equal(new[] { BillsManager.BillType.Electric, BillsManager.BillType.Water }, BillsManager.bills.Select(b => b.billType));
            // Electric is billed at 0.12 per unit and water at 0.05, so the water bill is 3 × 9.5
            // × 0.05 = 1.425, and both usages reset to 0.
            Assert.Equal(3 * daily * 0.12f, BillsManager.bills[0].payout, 3);
            Assert.Equal(3 * 9.5f * 0.05f, BillsManager.bills[1].payout, 3);
            Assert.Equal((0, 0), (bills.electricUsage, bills.waterUsage));

            // A solar panel works the usage off by day, and takes 8 off each day's.
            Place<SolarPanel>("Solar Panel", yard);
            // At noon one panel works usage off at 0.3 per second, so 5 s takes 10 down to 8.5.
            EnviroSkyMgr.instance.SetTimeOfDay(12);
            bills.electricUsage = 10;
            Host.Run(5);
            Assert.Equal(10 - 5 * 0.3f, bills.electricUsage, 1);
            float left = bills.electricUsage;
            PassADay();
            // At the day's end the panel also takes 8 off the day's usage, so usage becomes left +
            // daily − 8.
            Assert.Equal(left + daily - 8, bills.electricUsage, 1);
        }

        /// <summary>
        /// Tab (opens the tablet, or goes back to its home screen), then the app's icon; the
        /// app's rows are rebuilt by the next frame.
        /// </summary>
        static void OpenApp(string app)
        {
            // Tab then the icon opens the named app, and the frame after lets its rows be rebuilt.
            Player.Press(KeyCode.Tab);
            Player.Click(app);
            Host.Frame();
        }

        [Fact]
        public void PayingABillInTheBillsPanelTakesItsAmount()
        {
            Open();
            BillsManager.instance.OnBill(BillsManager.BillType.Water, 12);
            BillsManager.instance.OnBill(BillsManager.BillType.Electric, 30);
            Money = 100;
            OpenApp("Bills");
            var rows = World.billsPanel.content.GetComponentsInChildren<UIContent>();
            // Rows follow the order the bills were raised, water first, showing its amount as
            // "12$".
            Assert.Equal(("Water", "12$"), (rows[0].nameText.text, rows[0].descriptionText.text));
            Player.Click(rows[0].GetComponentInChildren<UnityEngine.UI.Button>());
            Host.Frame();

            // Paying the 12 water bill leaves the electric bill as the only bill and the only row.
            Assert.Equal(100 - 12, Money);
            Assert.Equal(BillsManager.BillType.Electric, BillsManager.bills.Single().billType);
            Assert.Equal("Electric", World.billsPanel.content.GetComponentsInChildren<UIContent>().Single().nameText.text);
        }

        [Fact]
        public void ABillIsNotPaidWithoutTheMoney()
        {
            Open();
            BillsManager.instance.OnBill(BillsManager.BillType.Electric, 30);
            Money = 20;
            OpenApp("Bills");
            Player.Click(World.billsPanel.content.GetComponentInChildren<UnityEngine.UI.Button>());
            Host.Frame();

            // With 20 money a bill of 30 is not paid: money and the bill list stay as they were.
            Assert.Equal(20, Money);
            Assert.Single(BillsManager.bills);
        }

        [Fact]
        public void UnpaidBillsStopLightsCamerasAndWater()
        {
            Open();
            // The street lamp's Light and the camera's Animator are enabled at 21:00 while no
            // bills are unpaid.
            var lamp = Place<AutoLight>("Street Lamp", yard).GetComponentInChildren<Light>();
            var camera = Place<SecurityCamera>("Security Camera", yard + new Vector3(3, 0, 0)).GetComponentInChildren<Animator>();
            PickUp(World.prefabs.items["Hose"]);
            EnviroSkyMgr.instance.SetTimeOfDay(21);
            Host.Run(2);
            Assert.True(lamp.enabled);
            Assert.True(camera.enabled);

            BillsManager.instance.OnBill(BillsManager.BillType.Electric, 30);
            BillsManager.instance.OnBill(BillsManager.BillType.Water, 10);
            // With both bills unpaid, two seconds later both are off.
            Host.Run(2);
            Assert.False(lamp.enabled);
            Assert.False(camera.enabled);

            float water = BillsManager.instance.waterUsage;
            // A one-second hold with the hose uses no water and plays no spray while the water
            // bill is unpaid.
            Player.Hold(KeyCode.Mouse0, 1);
            Assert.Equal(water, BillsManager.instance.waterUsage);
            Assert.False(World.player.GetComponentInChildren<Hose>().particle.isPlaying);
        }

        // ---- U7 bank loans ----

        static UIContent Loan(int index) => World.bankPanel.content.GetComponentsInChildren<UIContent>()[index];

        /// <summary>
        /// One frame after the click lets the bank rows refresh before their labels are read.
        /// </summary>
        static void ClickLoan(int index)
        {
            Player.Click(Loan(index).GetComponentInChildren<UnityEngine.UI.Button>());
            Host.Frame();
        }

        [Fact]
        public void AnApprovedLoanIsCreditedThenPaidDailyAndClosedEarlyWithoutTheInterest()
        {
            Open();
            // Before applying, the first row offers Apply; after the click it reads In Progress
            // until the bank's mail comes.
            Money = 2500;
            OpenApp("Bank");
            Assert.Equal("Apply", Loan(0).secondNameText.text);
            ClickLoan(0);
            Assert.True(Sent("We will send you an e-mail when your apply is completed."));
            Assert.Equal("In Progress", Loan(0).secondNameText.text);

            Assert.True(Host.RunUntil(() => MailManager.emails.Any(m => m.from == "Corner Bank"), 60));
            Assert.StartsWith("Your apply has been approved", MailManager.emails.Last(m => m.from == "Corner Bank").message);
            // Approval credits 1000, taking 2500 to 3500, and opens a loan of 1100 paid over 15
            // days at about 73.33 a day.
            Assert.Equal(3500, Money);
            var loan = BankManager.instance.activeLoans.Single();
            Assert.Equal((1100f, 1100f / 15), (loan.remainingLoan, loan.dailyPayment));

            PassADay();
            // One day later both money and the remaining loan have dropped by 1100 / 15.
            Assert.Equal(3500 - 1100f / 15, Money, 2);
            Assert.Equal(1100 - 1100f / 15, loan.remainingLoan, 2);

            OpenApp("Bank");
            ClickLoan(0);
            // Closing early pays the remaining loan less 100: 3426.67 − (1026.67 − 100) = 2500,
            // the same as 3500 − 1100 + 100.
            Assert.Equal(3500 - 1100 + 100, Money, 2);
            Assert.Empty(BankManager.instance.activeLoans);
            Assert.Equal("Apply", Loan(0).secondNameText.text);
        }

        [Fact]
        public void LoansAreRefusedBeforeTheTutorialOrWithABillAndNotClosedWithoutTheMoney()
        {
            // A new game on Medium, with its opening dialog dismissed by OK, starts before any
            // tutorial step is done.
            Assert.True(Game.NewGame("Test", DifficultyManager.Difficulty.Medium));
            Player.Click("OK");
            Money = 3000;
            OpenApp("Bank");
            ClickLoan(0);
            Assert.True(Sent("You need to complete tutorial first"));
            Assert.Equal("Apply", Loan(0).secondNameText.text);

            // The first day's steps done, but a bill is unpaid: the bank says no.
            var tutorial = TutorialManager.instance;
            while (tutorial.tutorials.Any(t => t.requiredDay == 0 && !t.completed)) tutorial.Complete(tutorial.current);
            // An unpaid water bill makes the application end in a rejection mail, with no money
            // credited and no loan opened.
            BillsManager.instance.OnBill(BillsManager.BillType.Water, 10);
            ClickLoan(0);
            Assert.True(Host.RunUntil(() => MailManager.emails.Any(m => m.from == "Corner Bank"), 60));
            Assert.StartsWith("Your apply has been rejected", MailManager.emails.Last(m => m.from == "Corner Bank").message);
            Assert.Equal("Apply", Loan(0).secondNameText.text);
            Assert.Equal(3000, Money);
            Assert.Empty(BankManager.instance.activeLoans);

            // A running loan is not closed early without the money for it.
            BankManager.instance.activeLoans.Add(new BankManager.LoanSaveData { index = 1, remainingLoan = 5750, dailyPayment = 5750f / 15 });
            Money = 100;
            OpenApp("Bank");
            ClickLoan(1);
            Assert.True(Sent("Not Enough Money"));
            Assert.Equal(100, Money);
            Assert.Single(BankManager.instance.activeLoans);
        }

        [Fact]
        public void ALoanWithLessThanItsInterestLeftClosesEarlyForNothing()
        {
            Open();
            // With 60 left, less than the 100 taken off when this row closes early, closing it
            // costs nothing: money stays 500 and the loan is removed.
            BankManager.instance.activeLoans.Add(new BankManager.LoanSaveData { index = 0, remainingLoan = 60, dailyPayment = 1100f / 15 });
            Money = 500;
            OpenApp("Bank");
            ClickLoan(0);

            Assert.Equal(500, Money);
            Assert.Empty(BankManager.instance.activeLoans);
        }
    }
}
