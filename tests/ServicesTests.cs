/*
 * Drives a running game through simulated key presses, clicks and waits (Player and Host from
 * GameTest) and checks station prices, fuel orders, repairs and upgrades, and the car services.
 * Each test starts a game with OpenStation or OwnStation, then uses the helpers here to open phone
 * apps, pick items up, hold E on objects and scrub or face cars. The car-service tests first wait
 * for a car with CarAtPump, then CarLeavingThePump sets its dirt and tyres so the car picks the
 * service under test. Statics such as Notifications.sent, TutorialManager.instance and
 * Sponge.lastNotifyTime outlive a test, so tests clear them or put them back.
 */
using System.Linq;
using Example;
using Group3d.Notifications;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Price = PriceManager.PriceType;

namespace Tests
{
    /// <summary>Prices, fuel, building up the station and the car services (B7, B8, B10, B11).</summary>
    public class ServicesTests : GameTest
    {
        // The toasts sent by earlier tests are kept with the stand-in's static list.
        public ServicesTests() => Notifications.sent.Clear();

        /// <summary>
        /// Reads the live multiplier from the PriceManager singleton, so expected payouts follow
        /// whatever multiplier is set at the time of the check.
        /// </summary>
        static float Multiplier(Price type) => PriceManager.instance.GetPrice(type).multiplier;

        /// <summary>
        /// Tab comes first so that the app's button can be clicked by its label.
        /// </summary>
        static void OpenApp(string app)
        {
            // Unlike the app buttons, the phone is opened by key, not by click.
            Player.Press(KeyCode.Tab);
            Player.Click(app);
        }

        /// <summary>
        /// First throws when no row has that name, so a renamed row fails the test here rather than
        /// at a later assertion.
        /// </summary>
        static UIContent Row(Transform list, string name) =>
            list.GetComponentsInChildren<UIContent>().First(r => r.nameText.text == name);

        /// <summary>A new game with the station bought but its dispenser still locked.</summary>
        static void OwnStation()
        {
            // The ToolTips preference is stored before the game starts, so NewGame already sees it
            // at 0.
            PlayerPrefs.SetInt("ToolTips", 0);
            // NewGame returns whether the game started; asserting it stops the test at once when
            // it did not.
            Assert.True(Game.NewGame("Test", DifficultyManager.Difficulty.Medium));
            // Unlike OpenStation, only ownership is set here, so the dispenser and bays keep their
            // starting state.
            World.station.ownedByPlayer = true;
            World.station.purchaseable = false;
        }

        /// <summary>Puts a new tool or item down before the player and picks it up with E.</summary>
        static void PickUp(GameObject prefab)
        {
            var t = World.player.transform;
            // The item appears one unit in front of the player, close enough to be used right
            // away.
            var item = Object.Instantiate(prefab, t.position + t.forward, Quaternion.identity);
            // One frame passes so the new object is in the scene before the player uses it.
            Host.Frame();
            Player.Use(item.transform);
        }

        /// <summary>Holds E on the object until its hold and the hammer swing are over.</summary>
        static void HoldE(Component target)
        {
            Player.Face(target);
            // The hold and the following 1.5 s run together cover the hold time and the hammer
            // swing before anything is asserted.
            Player.Hold(KeyCode.E, 1.5f);
            Host.Run(1.5f);
        }

        /// <summary>Stands beside the car's tyre, outside the car, and looks at it.</summary>
        static void FaceTyre(Component tyre)
        {
            var car = tyre.GetComponentInParent<StationCar>().transform;
            // The tyre's local x in the car's space gives the side: a front-left tyre at local x
            // -0.8 gives Sign -1, so the player stands 1.3 units along -car.right from the tyre,
            // just outside that side.
            Player.Stand(tyre.transform.position + car.right * Mathf.Sign(car.InverseTransformPoint(tyre.transform.position).x) * 1.3f);
            Player.LookAt(tyre.transform.position);
        }

        /// <summary>
        /// Stands by the car's left side and holds the mouse button on it at that point along it
        /// until done.
        /// </summary>
        static bool Scrub(StationCar car, float along, System.Func<bool> done, float seconds)
        {
            var t = car.transform;
            // Local point (-3, 0, along) is three units off the car's left side at that length;
            // the tests pass -1 for the rear half and 0.8 for the front half.
            Player.Stand(t.TransformPoint(new Vector3(-3, 0, along)));
            // Aims at the car's left flank at height 1.2, level with the same length along the
            // car.
            Player.LookAt(t.TransformPoint(new Vector3(-0.9f, 1.2f, along)));
            Host.Hold(KeyCode.Mouse0);
            // RunUntil polls done each frame for up to the given seconds and returns false on
            // timeout, so the button is still released either way.
            bool finished = Host.RunUntil(done, seconds);
            Host.Release(KeyCode.Mouse0);
            // A frame after release lets the game see the button go up before the next scrub or
            // assertion.
            Host.Frame();
            return finished;
        }

        /// <summary>Waits for a car at its pump with its customer out beside it.</summary>
        static StationCar CarAtPump()
        {
            // Waits up to 90 s for any pump whose car has settled and whose customer is out
            // waiting for fuel.
            Assert.True(Host.RunUntil(() => World.station.pumps.Any(p => p.currentCar && p.currentCar.Stable() && p.currentCar.customer
                && p.currentCar.customer.stationCustomerStatus == StationCustomerStatus.WaitingFuel), 90));
            return World.station.pumps.First(p => p.currentCar && p.currentCar.Stable()).currentCar;
        }

        /// <summary>
        /// A car done at its pump (fuel in, customer walking back to it) with that much dirt, its
        /// tyres fine but the worn and the flat one named; it then picks its service itself.
        /// </summary>
        static StationCar CarLeavingThePump(float dirt, string worn = null, string flat = null)
        {
            var car = CarAtPump();
            // Every dirt patch gets the same level; 0 leaves the car clean, so it does not choose
            // a wash.
            foreach (var d in car.dirtyness.dirts) d.dirtyness = dirt;
            // Payment for cleaning is only possible when there is dirt to clean.
            car.dirtyness.CanTakeMoneyForClear = dirt > 0;
            // With worn null every Repairable is marked completed; otherwise only the tyre under
            // the named wheel is left to repair.
            foreach (var r in car.GetComponentsInChildren<Repairable>()) r.completed = r.transform.parent.name != worn;
            // With flat null no tyre is damaged; otherwise only the one under the named wheel is.
            foreach (var i in car.GetComponentsInChildren<Inflatable>()) i.isDamaged = i.transform.parent.name == flat;
            // No fuel left to pump, so fuelling counts as done.
            car.requiredFuel = 0;
            car.customer.stationCustomerStatus = StationCustomerStatus.Returning;
            return car;
        }

        // ---- B7 prices ----

        [Fact]
        public void PriceSlidersSetTheMultipliersTheStationCharges()
        {
            OpenStation();
            OpenApp("Prices");
            // Slider values are set directly, not dragged, and the panel is left to apply them.
            Row(World.pricePanel.content, "Fuel").slider.value = 1.25f;
            Row(World.pricePanel.content, "Wash").slider.value = 0.8f;
            // Three seconds give the price manager, panel text and sign time to catch up.
            Host.Run(3);

            Assert.Equal(1.25f, Multiplier(Price.Fuel));
            Assert.Equal(0.8f, Multiplier(Price.Wash));
            Assert.Equal("x0.80", Row(World.pricePanel.content, "Wash").descriptionText.text);
            // The sign shows the base per-gallon price times the fuel multiplier with two
            // decimals, e.g. 2.00 becomes "2.50$".
            Assert.Equal((World.station.fuelPricePerGallon * 1.25f).ToString("N2") + "$", World.stationSign.priceTexts[0].text);
        }

        // ---- B8 fuel ----

        [Fact]
        public void OrderedFuelComesByTruckAndHoldingEOnItFillsTheTank()
        {
            OpenStation();
            // With 40 in the tank and the slider at 100, the order is for 60, which is what the
            // price below is worked out from.
            World.station.fuel = 40;
            Money = 1000;
            OpenApp("Fuel");
            World.fuelPanel.fuelSlider.value = 100;
            Host.Frame();
            float price = 60 * World.station.fuelPricePerGallonForOrder;
            Assert.Equal(price.ToString("N1") + "$", World.fuelPanel.priceText.text);
            Player.Click("Order Fuel");
            // The whole price is taken when the order is clicked, before any truck arrives.
            Assert.Equal(1000 - price, Money);
            Player.Press(KeyCode.Tab);
            Player.Press(KeyCode.Tab);

            // Waits up to 60 s for the truck to exist and stand idle at the station.
            Assert.True(Host.RunUntil(() => FuelCar.instance && FuelCar.instance.carStatus == Car.CarStatus.Idle, 60));
            Assert.True(Sent("Fuel Tank Reached To Station"));
            var truck = FuelCar.instance;
            // The player faces the truck from 2.5 units away so E reaches it.
            Player.Face(truck, 2.5f);
            // In a scene without a tutorial manager the truck is unloaded and leaves all the same.
            var tutorial = TutorialManager.instance;
            // The instance is cleared only for the hold and restored at once, so later tests still
            // find it.
            TutorialManager.instance = null;
            Player.Hold(KeyCode.E, 2);
            TutorialManager.instance = tutorial;

            // The tank must reach 100 to two decimals after the hold.
            Assert.Equal(100, World.station.fuel, 2);
            Assert.Equal(Car.CarStatus.Exiting, truck.carStatus);

            // The next truck, ordered while this one drives off, is still known once it has gone.
            World.station.fuel = 40;
            OpenApp("Fuel");
            World.fuelPanel.fuelSlider.value = 100;
            Host.Frame();
            Player.Click("Order Fuel");
            // Unity's null check turns true once the first truck object is destroyed.
            Assert.True(Host.RunUntil(() => truck == null, 60));
            Assert.True(FuelCar.instance);
            // The static instance must point at the one truck still in the scene, not at the
            // destroyed one.
            Assert.Same(Object.FindObjectOfType<FuelCar>(), FuelCar.instance);

            // A worker unloads that one, still without a tutorial manager: it leaves too.
            truck = FuelCar.instance;
            Assert.True(Host.RunUntil(() => truck.carStatus == Car.CarStatus.Idle, 60));
            TutorialManager.instance = null;
            // NPCInteract unloads the truck the way a worker does, without the player.
            truck.NPCInteract();
            TutorialManager.instance = tutorial;
            Assert.Equal(Car.CarStatus.Exiting, truck.carStatus);
        }

        [Fact]
        public void FuelOrdersAreRefusedWithoutAnAmountOrMoneyOrWhileATruckIsComing()
        {
            OpenStation();
            World.station.fuel = 40;
            // 100 is less than the price of 60 units at the order rate, so the second click is
            // refused for money.
            Money = 100;
            OpenApp("Fuel");
            Host.Frame();
            // The slider is still at 0 here, so the first refusal is for the amount.
            Player.Click("Order Fuel");
            Assert.True(Sent("You Must Choose Amount"));
            World.fuelPanel.fuelSlider.value = 100;
            Host.Frame();
            Player.Click("Order Fuel");
            Assert.True(Sent("Not Enough Money"));
            // Refused orders charge nothing.
            Assert.Equal(100, Money);

            // The player stands where trucks come in, so the ordered one waits to appear.
            Money = 1000;
            // Standing on the spawn point keeps the ordered truck from appearing while the second
            // order is tried.
            Player.Stand(World.station.carSpawnPointReference.position);
            Player.Click("Order Fuel");
            // The first order has already been charged; the money after it is kept to show the
            // refused one takes nothing more.
            float charged = Money;
            Host.Run(1);
            Player.Click("Order Fuel");
            Assert.True(Sent("Already In Progress"));
            Assert.Equal(charged, Money);
            // Moving far away frees the spawn point; the truck must then appear within 5 s.
            Player.Stand(new Vector3(0, 0, -15));
            Assert.True(Host.RunUntil(() => FuelCar.instance, 5));
            Host.Run(5);
            // Five more seconds pass so a second truck from the refused order would have time to
            // show.
            Assert.Single(Object.FindObjectsOfType<FuelCar>());
            // The one truck carries 60, the gap between 40 in the tank and the slider's 100.
            Assert.Equal(60, FuelCar.instance.orderAmount, 2);
        }

        [Fact]
        public void TheFuelPanelToggleClosesTheStation()
        {
            OpenStation();
            // A second, open station far off does not write over this one's banner.
            var far = new GameObject("Far Station");
            // The object is inactive while the StationManager is added so its fields are set
            // before activation wakes the component.
            far.SetActive(false);
            far.transform.position = new Vector3(0, 0, 1000);
            // An empty repairingPoints array gives the far station no bays.
            far.Add<StationManager>(s => { s.purchaseable = false; s.repairingPoints = new RepairingPoint[0]; });
            far.SetActive(true);
            OpenApp("Fuel");
            // The toggle is switched directly rather than clicked.
            World.fuelPanel.stationOpenToggle.isOn = false;
            Player.Press(KeyCode.Tab);
            Player.Press(KeyCode.Tab);
            Host.Run(2);

            Assert.False(World.station.isOpen);
            Assert.Equal("Station Closed", World.fuelPanel.stationOpenText.text);
            Assert.Equal("Station Closed", World.ui.dirtyText.text);
            // RunUntil returning false means the banner kept "Station Closed" for the full 2 s.
            Assert.False(Host.RunUntil(() => World.ui.dirtyText.text != "Station Closed", 2));
        }

        // ---- B10 building up the station ----

        [Fact]
        public void HoldingEWithTheHammerRepairsThenUpgradesTheWashBay()
        {
            OpenStation();
            Money = 2000;
            // Using the hammer in the world puts it in the player's hand.
            Player.Use(World.hammer);
            var bay = World.washBay.upgradeablePump;
            // No clearing point exists while the wash bay is still broken.
            Assert.Null(World.station.GetClearingPoint());

            HoldE(bay);
            Assert.Equal(1, bay.currentUpgrade);
            // The first hold repairs the bay and takes 300.
            Assert.Equal(2000 - 300, Money);
            // Level 1's objects are shown and level 0's hidden, so only one level's look is
            // active.
            Assert.True(bay.pumpUpgrades[1].enableObjects[0].activeSelf);
            Assert.False(bay.pumpUpgrades[0].enableObjects[0].activeSelf);
            // Once repaired, the wash bay is the place the station sends cars to be cleaned.
            Assert.Same(World.washBay, World.station.GetClearingPoint());

            HoldE(bay);
            Assert.Equal(2, bay.currentUpgrade);
            // The second hold upgrades to level 2 and takes a further 500 * 2.
            Assert.Equal(2000 - 300 - 500 * 2, Money);
            Assert.True(bay.pumpUpgrades[2].enableObjects[0].activeSelf);
        }

        [Fact]
        public void HoldingEWithTheHammerUnlocksTheDispenser()
        {
            OwnStation();
            Money = 1000;
            Player.Use(World.hammer);
            HoldE(World.gasPump);

            Assert.True(World.gasPump.isUnlocked);
            Assert.Equal(1000 - World.gasPump.unlockPrice, Money);
            // Every pump entry that points at this dispenser counts, and there must be as many as
            // its attachCount.
            Assert.Equal(World.gasPump.attachCount, World.station.pumps.Count(p => p.gasPump == World.gasPump));
        }

        [Fact]
        public void EWithAFuelCanAtTheGasTankFillsTheCan()
        {
            OpenStation();
            float fuel = World.station.fuel;
            PickUp(World.prefabs.fuelCan);
            // Pickable.current is the item now in the player's hand.
            var can = Pickable.current.GetComponent<FuelCan>();
            Player.Use(World.gasTank);

            // The test expects the can full at 100 while the station's tank drops by 5.
            Assert.Equal(100, can.amount);
            Assert.Equal(fuel - 5, World.station.fuel);
        }

        [Fact]
        public void TheUpgradesPanelBuysUpgradesTheGameReads()
        {
            OpenStation();
            Money = 3000;
            OpenApp("Upgrades");
            // The buy button sits inside the row; a frame afterwards lets the purchase take
            // effect.
            Player.Click(Row(World.stationUpgrades.content, "Fuel Tank Capacity").GetComponentInChildren<Button>());
            Host.Frame();
            Player.Click(Row(World.playerUpgrades.content, "Working Speed").GetComponentInChildren<Button>());
            Host.Frame();

            // The two purchases are expected to cost 700 and 400.
            Assert.Equal(3000 - 700 - 400, Money);
            Assert.Equal(1, UpgradeManager.instance.GetUpgradeLevel("Fuel Tank Capacity"));
            // Level 1 of the tank upgrade raises the station's maximum fuel to 120.
            Assert.Equal(120, World.station.maxFuel);
            Assert.Equal(1, UpgradeManager.instance.GetUpgradeLevel("Working Speed"));
            // The row shows the level reached out of the levels on offer.
            Assert.Equal("1/5", Row(World.playerUpgrades.content, "Working Speed").secondNameText.text);
        }

        [Fact]
        public void RepairsUnlocksAndUpgradesAreRefusedWithoutTheHammerOrTheMoney()
        {
            OwnStation();
            Money = 50;
            var bay = World.washBay.upgradeablePump;
            Host.Run(6); // the hammer notice comes at most every 15 s from the start
            // No hammer is held yet, so the hold gives the hammer notice instead of a repair.
            HoldE(bay);
            Assert.True(Sent("You need Hammer"));

            Player.Use(World.hammer);
            HoldE(bay);
            HoldE(World.gasPump);
            // Both the bay and the dispenser refuse for money once the hammer is held.
            Assert.Equal(2, Notifications.sent.Count(n => n.text == "Not Enough Money"));
            Assert.Equal(0, bay.currentUpgrade);
            Assert.False(World.gasPump.isUnlocked);

            OpenApp("Upgrades");
            Player.Click(Row(World.playerUpgrades.content, "Working Speed").GetComponentInChildren<Button>());
            // The upgrades panel adds a third refusal for the same reason.
            Assert.Equal(3, Notifications.sent.Count(n => n.text == "Not Enough Money"));
            Assert.Equal(0, UpgradeManager.instance.GetUpgradeLevel("Working Speed"));
            // None of the refused actions took any money.
            Assert.Equal(50, Money);
        }

        // ---- B11 car services ----

        [Fact]
        public void AtTheWashBayTheSpongeAndHoseCleanTheCarWhichPaysAndLeaves()
        {
            OpenStation();
            // Level 1 makes the wash bay usable as the clearing point, so the dirty car heads
            // there.
            World.washBay.upgradeablePump.currentUpgrade = 1;
            // A light coat of dirt on every patch, so the car picks a wash.
            var car = CarLeavingThePump(0.1f);
            Assert.True(Host.RunUntil(() => car.stationCarStatus == StationCarStatus.Clearing, 60));
            // Three seconds let the car settle so the bay records it as its current car.
            Host.Run(3);
            Assert.Same(car, World.washBay.current);
            float money = Money;

            // The sponge foams the rear half; the hose washes the front half, then the rear.
            PickUp(World.prefabs.items["Sponge"]);
            // done never returns true, so the sponge works the rear half for the full 2 s.
            Scrub(car, -1, () => false, 2);
            Assert.NotEmpty(car.dirtyness.foamObjects);
            PickUp(World.prefabs.items["Hose"]);
            // The front half is hosed until at most one dirty patch is left.
            Assert.True(Scrub(car, 0.8f, () => car.dirtyness.dirts.Count(d => d.dirtyness > 0) <= 1, 30));
            // The rear is then hosed until the car, fully clean, pays and starts to leave.
            Assert.True(Scrub(car, -1, () => car.stationCarStatus == StationCarStatus.Exiting, 30));
            Host.Run(1);

            Assert.True(car.dirtyness.AllClear());
            Assert.Null(World.washBay.current);
            // The wash itself, and the cleaning reward of 2 to 19.
            Assert.InRange(Money - money - 35 * Multiplier(Price.Wash), 2, 19);
        }

        [Fact]
        public void TheWashTunnelPullsTheCarThroughCleanThenItPaysAndLeaves()
        {
            OpenStation();
            var tunnel = World.washTunnel;
            tunnel.upgradeablePump.currentUpgrade = 1;
            var car = CarLeavingThePump(0.2f);
            Assert.True(Host.RunUntil(() => car.stationCarStatus == StationCarStatus.Clearing, 60));
            // While a car is being cleaned the tunnel's animator is active and its sound plays.
            Assert.True(tunnel.animator.GetBool("Active"));
            Assert.True(tunnel.audioSource.isPlaying);
            // The player stands 6 and 4 units off the tunnel's reference point while it works.
            Player.Stand(tunnel.positionReference.position + new Vector3(6, 0, 4));
            float money = Money;

            Assert.True(Host.RunUntil(() => car.stationCarStatus == StationCarStatus.Exiting, 90));
            Assert.True(car.dirtyness.AllClear());
            // The car must end within half a unit of the tunnel's exit point.
            Assert.True(Vector3.Distance(car.transform.position, tunnel.exitPositionReference.position) < 0.5f);
            Assert.False(tunnel.animator.GetBool("Active"));
            // The tunnel pays exactly the wash price times its multiplier, with no extra cleaning
            // reward.
            Assert.Equal(35 * Multiplier(Price.Wash), Money - money, 2);
        }

        [Fact]
        public void AtTheRepairBayTheTyreIsUnscrewedAndRefittedThenTheCarPaysAndLeaves()
        {
            OpenStation();
            var bay = World.repairBay;
            bay.upgradeablePump.currentUpgrade = 1;
            var car = CarLeavingThePump(0, worn: "Wheel FL");
            // Waits for the repair state and for the lift to raise the car above y = 1.
            Assert.True(Host.RunUntil(() => car.stationCarStatus == StationCarStatus.Repairing && car.transform.position.y > 1, 60));
            Assert.Same(car, bay.current);
            // The station closes meanwhile: the lift still brings the repaired car down.
            World.station.isOpen = false;
            var tyre = car.GetComponentsInChildren<Repairable>().First(r => !r.completed);
            FaceTyre(tyre);
            // E on the tyre starts the repair and makes it the Repairable in use.
            Player.Press(KeyCode.E);
            Assert.Same(tyre, Repairable.IsUsing);
            float money = Money;

            // Each wheel nut is turned out, the tyre comes off, then each is turned back in.
            Host.Hold(KeyCode.Mouse0);
            // The first pass turns the nuts out; the second, once the tyre is refitted, turns them
            // back in.
            foreach (bool remove in new[] { true, false })
            {
                // Each pass waits until the tyre's remove flag matches that pass.
                Assert.True(Host.RunUntil(() => tyre.remove == remove, 5));
                foreach (var screw in tyre.screws)
                {
                    Assert.True(Host.RunUntil(() =>
                    {
                        // The cursor is put on the nut each frame; a nut is out at amount 1 and
                        // back in at 0.
                        Host.SetMousePosition(World.camera.WorldToScreenPoint(screw.transform.position));
                        return remove ? screw.amount >= 1 : screw.amount <= 0;
                    }, 5));
                }
            }
            Host.Release(KeyCode.Mouse0);

            Assert.True(Host.RunUntil(() => car.stationCarStatus == StationCarStatus.Exiting, 10));
            Assert.True(tyre.completed);
            Assert.Null(Repairable.IsUsing);
            Assert.Null(bay.current);
            // The repair payout is expected to be 25 * (1 + 1) times the repair multiplier.
            Assert.Equal(25 * (1 + 1) * Multiplier(Price.Repair), Money - money, 2);
        }

        [Fact]
        public void AtTheTyreBayTheInflatorHoseFillsTheFlatTyreThenTheCarPaysAndLeaves()
        {
            OpenStation();
            var car = CarLeavingThePump(0, flat: "Wheel FR");
            // Without a tutorial manager in the scene the car still leaves its pump.
            var tutorial = TutorialManager.instance;
            TutorialManager.instance = null;
            // The result is kept and the instance restored before asserting, so a timeout does not
            // leave it null for later tests.
            bool atBay = Host.RunUntil(() => car.stationCarStatus == StationCarStatus.Inflate, 60);
            TutorialManager.instance = tutorial;
            Assert.True(atBay);
            Assert.Same(car, World.tyreBay.current);
            var tyre = car.GetComponentsInChildren<Inflatable>().First(i => i.isDamaged);
            var hose = World.inflateTool.GetComponentInChildren<InflateHand>();
            // The hose's parent on the inflator is kept to check it goes back there.
            var rest = hose.transform.parent;
            float money = Money;
            // The inflator is moved after the hose has started on it; the hose goes back onto it.
            Vector3 onTool = hose.transform.localPosition;
            World.inflateTool.transform.position += new Vector3(0, 0, 1);

            Player.Face(hose);
            // Holding E on the hose takes it into the player's hand.
            Player.Hold(KeyCode.E, 1.5f);
            Assert.Same(hose, InflateHand.current);
            FaceTyre(tyre);
            // Holding E on the flat tyre attaches the hose to it.
            Player.Hold(KeyCode.E, 1.5f);
            Assert.Same(hose, tyre.inflateHand);
            // The tyre fills on its own; it has up to 60 s.
            Assert.True(Host.RunUntil(() => !tyre.isDamaged, 60));
            FaceTyre(tyre);
            // A further hold on the filled tyre ends the service; the car must leave within 5 s.
            Player.Hold(KeyCode.E, 1.5f);
            Assert.True(Host.RunUntil(() => car.stationCarStatus == StationCarStatus.Exiting, 5));
            // The mouse press after the service lets go of the hose.
            Player.Press(KeyCode.Mouse0);

            Assert.Null(InflateHand.current);
            Assert.Same(rest, hose.transform.parent);
            // The hose is back at its old local spot on the moved tool to within 0.01.
            Assert.True(Vector3.Distance(onTool, hose.transform.localPosition) < 0.01f);
            Assert.Null(World.tyreBay.current);
            // The payout is 15 times the inflate multiplier.
            Assert.Equal(15 * Multiplier(Price.Inflate), Money - money, 2);
        }

        [Fact]
        public void ACarAwayFromTheWashBayCannotBeWashed()
        {
            OpenStation();
            // This car is still at its pump, away from the wash bay.
            var car = CarAtPump();
            // Every patch is fully dirty, which the final check relies on.
            car.dirtyness.SetAllDirty();
            Sponge.lastNotifyTime = 0; // static: a wash in an earlier test set it
            PickUp(World.prefabs.items["Sponge"]);
            Player.Face(car, 2.5f);
            // One second of scrubbing is enough to show the refusal.
            Player.Hold(KeyCode.Mouse0, 1);

            Assert.True(Sent("Can't Be Done Here"));
            Assert.Empty(car.dirtyness.foamObjects);
            // No patch lost any dirt, so the sponge did nothing away from the bay.
            Assert.All(car.dirtyness.dirts, d => Assert.Equal(1, d.dirtyness));
        }
    }
}
