using System.Collections.Generic;
using System.Linq;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;
using Example;
using Group3d.Notifications;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Workers (B12): the workers app, the nightly salary and each role's work.</summary>
    public class WorkersTests : GameTest
    {
        // The toasts sent by earlier tests are kept with the stand-in's static list.
        public WorkersTests() => Notifications.sent.Clear();

        static StationManager Station => World.station;

        static string LastToast => Notifications.sent.Last().text;

        static UIContent[] HireRows => World.workersPanel.contentForHire.GetComponentsInChildren<UIContent>();

        static UIContent[] StaffRows => World.workersPanel.content.GetComponentsInChildren<UIContent>();

        static UIContent Row(UIContent[] rows, string name) => rows.Single(r => r.nameText.text == name);

        /// <summary>Clicks the row's button of that name and lets the UI rebuild.</summary>
        static void Click(UIContent row, string button)
        {
            Player.Click(row.GetComponentsInChildren<Button>().First(b => b.name == button));
            Host.Frame();
        }

        /// <summary>The station open, with thieves off in the settings (boxes stay put).</summary>
        void OpenStationWithoutThieves()
        {
            PlayerPrefs.SetInt("Thief", 0);
            OpenStation();
        }

        /// <summary>Opens the workers app with Tab and its icon.</summary>
        static void OpenWorkers()
        {
            Player.Press(KeyCode.Tab);
            Player.Click("Workers");
        }

        /// <summary>Hires them in the workers app, puts the tablet away and waits for them to arrive.</summary>
        static Worker Hire(string name)
        {
            OpenWorkers();
            Click(Row(HireRows, name), "Hire");
            Player.Press(KeyCode.Tab);
            Player.Press(KeyCode.Tab);
            Assert.True(Host.RunUntil(() => Station.workers.Any(w => w.workerName == name), 40));
            return Station.workers.Single(w => w.workerName == name);
        }

        /// <summary>Runs the clock into the evening until night falls.</summary>
        static void Night()
        {
            EnviroSkyMgr.instance.SetTimeOfDay(18.99f);
            Assert.True(Host.RunUntil(() => EnviroSkyMgr.instance.IsNight(), 5));
        }

        /// <summary>A box of the order put down where given, as the courier leaves it.</summary>
        static Box Delivered(string name, int amount, Vector3 at)
        {
            var go = Object.Instantiate(GameManager.instance.cardboardBoxObject, at, Quaternion.identity);
            var box = go.AddComponent<Box>();
            box.Initialize(OrderManager.instance.GetOrder(name), amount);
            go.GetComponent<Pickable>().pickableName = name;
            go.GetComponent<Pickable>().pickableType = PickableType.Placeable;
            return box;
        }

        static T Place<T>(string part, Vector3 at) where T : Component =>
            BuildingManager.Instance.PlaceBuildingPart(World.prefabs.parts[part], at, Quaternion.identity, Vector3.one, false).GetComponent<T>();

        /// <summary>A driver leaning on the car waiting for fuel, and not busy (smoking...).</summary>
        static bool Out(StationCustomer c) => c.stationCustomerStatus == StationCustomerStatus.WaitingFuel && c.stopTime <= 0
            && Vector3.Distance(c.transform.position, c.stationCar.leanPositionTransform.position) < 0.5f;

        /// <summary>
        /// Waits for cars at the first pumps with their drivers out. A driver reused from an
        /// earlier visit shows its last state until out of the car, so it must hold a while.
        /// </summary>
        static StationCar[] CarsWaiting(int count)
        {
            StationCar[] Waiting() => Station.pumps.Take(count).Select(p => p.currentCar).Where(c => c && c.Stable() && c.customer && Out(c.customer)).ToArray();
            StationCar[] cars = null;
            Assert.True(Host.RunUntil(() =>
            {
                if (Waiting().Length < count) return false;
                Host.Run(2);
                return (cars = Waiting()).Length == count;
            }, 90));
            return cars;
        }

        /// <summary>
        /// Cars at the first pumps, one per need, done with fuel: they then pick their service
        /// themselves: dirt to wash, the worn or the flat tyre named (the rest fine).
        /// </summary>
        static StationCar[] CarsLeavingThePumps(params (float dirt, string worn, string flat)[] needs)
        {
            int count = needs.Length;
            var cars = CarsWaiting(count);
            for (int c = 0; c < count; c++)
            {
                var car = cars[c];
                var (dirt, worn, flat) = needs[c];
                foreach (var d in car.dirtyness.dirts) d.dirtyness = 0;
                car.dirtyness.dirts[0].dirtyness = dirt;
                foreach (var r in car.GetComponentsInChildren<Repairable>()) r.completed = r.transform.parent.name != worn;
                foreach (var i in car.GetComponentsInChildren<Inflatable>()) i.isDamaged = i.transform.parent.name == flat;
                car.requiredFuel = 0;
                car.customer.stationCustomerStatus = StationCustomerStatus.Returning;
            }
            return cars;
        }

        /// <summary>The station's worker upgrades bought to the top: skilled hires, quick on their feet.</summary>
        static void TrainedCrew()
        {
            foreach (var u in UpgradeManager.instance.upgrades.Where(u => u.name == "Worker Speed" || u.name == "Better Quality Employees"))
            {
                u.level = u.maxLevel;
            }
        }

        // ---- the workers app ----

        [Fact]
        public void HiringAWorkerInTheWorkersAppBringsThemAfterADelay()
        {
            OpenStation();
            var other = Object.Instantiate(Station.gameObject, new Vector3(150, 0, 0), Quaternion.identity).GetComponent<StationManager>();
            OpenWorkers();
            Assert.Equal(6, HireRows.Length);
            Click(Row(HireRows, "Sam"), "Hire");

            Assert.Equal("Hired", LastToast);
            Assert.False(Station.GetHireableWorker("Sam").available);
            Assert.DoesNotContain("Sam", HireRows.Select(r => r.nameText.text));
            Host.Run(9.5f);
            Assert.Empty(Station.workers);

            // At another station the app lists that station's own people, and Sam still comes here.
            Vector3 here = World.player.transform.position;
            Player.Press(KeyCode.Tab);
            Player.Press(KeyCode.Tab);
            Player.Stand(other.transform.position);
            OpenWorkers();
            Assert.Contains("Sam", HireRows.Select(r => r.nameText.text));
            Assert.True(Host.RunUntil(() => Station.workers.Count > 0, 26));
            Assert.Empty(other.workers);
            Player.Press(KeyCode.Tab);
            Player.Press(KeyCode.Tab);
            Player.Stand(here);
            OpenWorkers();
            var sam = Station.workers.Single();
            Assert.Equal((WorkerType.Pump, 1, 60f), (sam.workerType, sam.level, sam.dailyPayment));
            Assert.Equal("60.0$", Row(StaffRows, "Sam").secondDescriptionText.text);
        }

        [Fact]
        public void HiringOverTheReputationCapIsRefused()
        {
            OpenStation();
            OpenWorkers();
            Assert.Equal(1, Station.MaxWorkerCount());
            Click(Row(HireRows, "Sam"), "Hire");
            // The one on the way counts already.
            Click(Row(HireRows, "Maya"), "Hire");

            Assert.Equal("You Have Maximum Employees", LastToast);
            Assert.True(Station.GetHireableWorker("Maya").available);
        }

        [Fact]
        public void RenamingAWorkerInTheWorkersApp()
        {
            OpenStation();
            var sam = Hire("Sam");
            OpenWorkers();
            Row(StaffRows, "Sam").inputField.text = "Sammy";
            Host.Run(3);

            Assert.Equal("Sammy", sam.GetName);
            Assert.Equal("Sammy", sam.nameText.text);
        }

        [Fact]
        public void FiringAWorkerSendsThemAway()
        {
            OpenStation();
            var sam = Hire("Sam");
            OpenWorkers();
            Click(Row(StaffRows, "Sam"), "Fire");

            Assert.Equal("Fired", LastToast);
            Assert.Equal(WorkerState.Quitting, sam.workerState);
            Assert.Empty(StaffRows);
            Assert.True(Host.RunUntil(() => !sam, 60));
            Assert.Empty(Station.workers);
        }

        [Fact]
        public void TheDetailsPanelTogglesAWorkersTasks()
        {
            OpenStation();
            var maya = Hire("Maya");
            OpenWorkers();
            Click(Row(StaffRows, "Maya"), "Details");
            var details = World.workersPanel.GetComponentInChildren<DetailedWorkerPanel>();
            var tasks = details.contentForToggle.GetComponentsInChildren<UIContent>();
            Assert.Equal(new[] { "CanDo_Sell", "CanDo_FillShelves" }, tasks.Select(t => t.nameText.text));
            Assert.All(tasks, t => Assert.True(t.toggle.isOn));
            Row(tasks, "CanDo_Sell").toggle.isOn = false;

            Assert.False(maya.CanDoList[Worker.CanDoType.Sell]);
            Assert.True(maya.CanDoList[Worker.CanDoType.FillShelves]);
        }

        [Fact]
        public void ThePaidRefreshDealsANewHireList()
        {
            OpenStation();
            Money = 500;
            OpenWorkers();
            Click(Row(HireRows, "Sam"), "Hire");
            var deals = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                Player.Click("Refresh List");
                Host.Frame();
                deals.Add(string.Join(",", HireRows.Select(r => r.nameText.text)));
            }

            Assert.Equal(200, Money);
            Assert.True(Station.GetHireableWorker("Sam").available);
            Assert.All(deals, d => Assert.Contains("Sam", d));
            // Each deal is shuffled anew (the same order three times: 1 in 720²).
            Assert.True(deals.Distinct().Count() > 1);
        }

        [Fact]
        public void ThePaidRefreshIsRefusedWithoutTheMoney()
        {
            OpenStation();
            Money = 50;
            OpenWorkers();
            Click(Row(HireRows, "Sam"), "Hire");
            Player.Click("Refresh List");

            Assert.Equal("Not Enough Money", LastToast);
            Assert.Equal(50, Money);
            Assert.False(Station.GetHireableWorker("Sam").available);
        }

        // ---- salary ----

        [Fact]
        public void EachNightTheSalaryIsPaidFromTheMoneyOrElseTheTill()
        {
            OpenStation();
            var sam = Hire("Sam");
            Money = 100;
            Station.moneyInCash = 100;
            Night();
            Assert.Equal((40f, 100f), (Money, Station.moneyInCash));

            EnviroSkyMgr.instance.SetTimeOfDay(8);
            Host.Frame();
            Money = 10;
            Night();
            Assert.Equal((10f, 40f), (Money, Station.moneyInCash));
            Assert.NotEqual(WorkerState.Quitting, sam.workerState);
        }

        [Fact]
        public void AWorkerWhoseSalaryCannotBePaidQuits()
        {
            OpenStation();
            var sam = Hire("Sam");
            Money = 50;
            Station.moneyInCash = 50;
            Night();

            Assert.Equal("Not enough money to pay salary", LastToast);
            Assert.Equal((50f, 50f), (Money, Station.moneyInCash));
            Assert.Equal(WorkerState.Quitting, sam.workerState);
            Assert.True(Host.RunUntil(() => !sam, 60));
            Assert.Empty(Station.workers);
        }

        // ---- the roles ----

        [Fact]
        public void ThePumpAttendantRefuelsACarAndUnloadsTheFuelTruck()
        {
            OpenStation();
            Station.fuel = 40;
            TrainedCrew();
            Hire("Sam");
            // A car stopping at a pump, with what it needs.
            Assert.True(Host.RunUntil(() => Station.pumps.Any(p => p.currentCar && p.currentCar.stationCarStatus == StationCarStatus.Idle), 60));
            var car = Station.pumps.First(p => p.currentCar && p.currentCar.stationCarStatus == StationCarStatus.Idle).currentCar;
            float need = car.requiredFuel;
            Assert.True(Station.SpawnFuelCar(60));

            // The attendant puts the nozzle in, takes it back once the car is full, and empties
            // the truck into the tank at once.
            float last = Station.fuel, rise = 0;
            Assert.True(Host.RunUntil(() =>
            {
                rise = Mathf.Max(rise, Station.fuel - last);
                last = Station.fuel;
                return rise > 0 && car.requiredFuel <= 0 && !World.nozzles.Any(n => n.activated && n.stationCar == car);
            }, 120));
            Assert.Equal(need * Station.fuelPricePerGallon, car.payout, 1);
            Assert.Equal(60, rise, 1);
        }

        static int OnShelf(string name) => World.shelf.groceryObjects.Count(g => g == name);

        [Fact]
        public void TheCashierRestocksTheShelfAndTheVendingMachineFromBoxesAndServesTheRegister()
        {
            OpenStationWithoutThieves();
            var machine = Place<VendingMachine>("Vending Machine", new Vector3(-6, 0, 8));
            // The cooler is kept for the player, so drinks go to the machine.
            World.cooler.cashierCanFill = false;
            World.shelf.groceryObjects.RemoveAll(g => g == "Chips");
            var at = Station.orderSpawnPointReference.position;
            var chips = Delivered("Chips", 3, at);
            var cola = Delivered("Cola", 5, at + Vector3.right);
            TrainedCrew();
            Hire("Maya");

            Assert.True(Host.RunUntil(() => !chips, 60));
            Assert.Equal(3, OnShelf("Chips"));
            Assert.True(Host.RunUntil(() => !cola, 60));
            Assert.Equal(Enumerable.Repeat("Cola", 5), machine.itemsInside);

            // A walk-in at the register: the cashier rings it up into the till.
            var front = World.register.groceryLines[0];
            Assert.True(Host.RunUntil(() => front.stationCustomer && !front.stationCustomer.stationCar
                && front.stationCustomer.stationCustomerStatus == StationCustomerStatus.Paying, 120));
            var customer = front.stationCustomer;
            float till = Station.moneyInCash;
            float price = customer.selectedGroceries.Sum(g => GroceryManager.instance.GetGroceryData(g).price)
                * PriceManager.instance.GetPrice(PriceManager.PriceType.Grocery).multiplier;
            Assert.True(Host.RunUntil(() => customer.stationCustomerStatus == StationCustomerStatus.Returning, 30));
            Assert.Equal(till + price, Station.moneyInCash, 2);
        }

        [Fact]
        public void TheWasherPutsOutAFireAndWashesACarAtTheBay()
        {
            OpenStation();
            World.washBay.upgradeablePump.currentUpgrade = 1;
            var fire = Object.Instantiate(GameManager.instance.fire, new Vector3(-15, 0, 0), Quaternion.identity);
            TrainedCrew();
            Hire("Leo");

            var car = CarsLeavingThePumps((0.3f, null, null)).Single();
            Assert.False(fire);
            float money = Money + Station.moneyInCash;
            Assert.True(Host.RunUntil(() => car.stationCarStatus == StationCarStatus.Exiting, 90));
            Assert.True(car.dirtyness.AllClear());
            Assert.Equal(35 * PriceManager.instance.GetPrice(PriceManager.PriceType.Wash).multiplier, Money + Station.moneyInCash - money, 2);
        }

        [Fact]
        public void TheRepairmanRepairsAndInflatesTyresAtTheBays()
        {
            OpenStation();
            World.repairBay.upgradeablePump.currentUpgrade = 1;
            TrainedCrew();
            Hire("Nina");
            var cars = CarsLeavingThePumps((0, "Wheel FL", null), (0, null, "Wheel FR"));
            float money = Money + Station.moneyInCash;

            Assert.True(Host.RunUntil(() => cars.All(c => c.stationCarStatus == StationCarStatus.Exiting), 120));
            Assert.All(cars[0].GetComponentsInChildren<Repairable>(), r => Assert.True(r.completed));
            Assert.All(cars[1].GetComponentsInChildren<Inflatable>(), i => Assert.False(i.isDamaged));
            float price(PriceManager.PriceType type) => PriceManager.instance.GetPrice(type).multiplier;
            Assert.Equal(25 * 2 * price(PriceManager.PriceType.Repair) + 15 * price(PriceManager.PriceType.Inflate), Money + Station.moneyInCash - money, 2);
        }

        [Fact]
        public void TheCleanerEmptiesTheTrashCleansAndRefillsTheDispensers()
        {
            OpenStationWithoutThieves();
            var trashBin = Place<TrashBin>("Trash Bin", new Vector3(6, 0, 6));
            trashBin.amount = trashBin.maxAmount;
            World.toilet.dirtyness.SetAllDirty();
            World.soapDispenser.remaining = 0;
            var soap = Delivered("Soap", 5, new Vector3(15, 0, 7));
            // One wrapper and one dirt spot are left of the neglect.
            var litter = World.litter[4];
            foreach (var l in World.litter.Where(l => l != litter)) Object.Destroy(l.gameObject);
            var dirt = World.dirt[0];
            foreach (var d in World.dirt.Skip(1)) d.gameObject.SetActive(false);
            Station.SpawnTrashCar(World.trashCan);
            TrainedCrew();
            var omar = Hire("Omar");

            Assert.True(Host.RunUntil(() => TrashCar.instance && TrashCar.instance.carStatus == Car.CarStatus.Exiting, 90));
            Assert.Contains(Notifications.sent, n => n.text == "Trash Can Cleared");
            // Customers may use the toilet, bin and floor again once done: each is noted when done.
            bool toilet = false, bin = false, floor = false;
            Assert.True(Host.RunUntil(() =>
            {
                toilet |= World.toilet.dirtyness.AllClear();
                bin |= trashBin.amount == 0;
                floor |= !dirt.gameObject.activeSelf;
                return toilet && bin && floor && soap.amount == 4 && !litter;
            }, 120));
            Assert.Equal(World.soapDispenser.max, World.soapDispenser.remaining);

            // The floor gets dirty again later; held up on the way to it, the cleaner gives up
            // after 20 s.
            Assert.True(Host.RunUntil(() => dirt.gameObject.activeSelf, 20 * 60));
            Assert.True(Host.RunUntil(() => omar.currentTarget == (SUPERCharacter.NPCIInteractable)dirt, 10));
            omar.navMeshAgent.isStopped = true;
            Assert.True(Host.RunUntil(() => omar.workerState == WorkerState.Idle, 22));
            Assert.True(dirt.gameObject.activeSelf);
        }

        [Fact]
        public void TheManagerWarnsASmokerAndOrdersFuelGoodsAndSuppliesOnThePC()
        {
            OpenStationWithoutThieves();
            foreach (var (part, x, y, z) in new[] { ("Table", 5f, 0f, 18f), ("Monitor", 5f, 0.8f, 18.2f), ("Computer Case", 5.5f, 0.8f, 18f),
                ("Keyboard", 4.8f, 0.8f, 17.8f), ("Mouse", 5.3f, 0.8f, 17.8f), ("Office Chair", 5f, 0f, 17f) })
            {
                Object.Instantiate(World.prefabs.items[part], new Vector3(x, y, z), Quaternion.identity);
            }
            // The PC looks for its parts while the player is near.
            Player.Stand(new Vector3(2, 0, 14));
            // Low fuel, an empty shelf, an empty soap dispenser: an order for each from the PC.
            Money = 1000;
            Station.fuel = 10;
            World.shelf.groceryObjects.Clear();
            World.soapDispenser.remaining = 0;
            TrainedCrew();
            var iris = Hire("Iris");
            // The couriers sent (one may come again with the next order).
            var sent = new HashSet<(CargoMan, Order)>();
            Assert.True(Host.RunUntil(() =>
            {
                sent.UnionWith(CargoMan.cargoMans.Select(c => (c, c.order)));
                return sent.Any(c => c.Item2.name == "Soap");
            }, 90));
            Assert.True(FuelCar.instance);
            Assert.Contains(sent, c => c.Item2.category == "Market");
            float fuel = (Station.maxFuel - 10) * Station.fuelPricePerGallonForOrder;
            Assert.Equal(1000 - fuel - sent.Sum(c => c.Item2.price * Mathf.Max(c.Item2.addAmount, 1)), Money, 2);

            // A driver lights up by the car: put out before the 30.5 s smoke would end.
            var smoker = CarsWaiting(1).Single().customer;
            Build.Set(smoker, "cigarette", true);
            Build.Set(smoker, "cigaretteDelay", 5f);
            Assert.True(Host.RunUntil(() => smoker.isUsingCigarette, 6));
            Assert.True(Host.RunUntil(() => !smoker.isUsingCigarette, 28));

            // One who lights up again and is gone for good before the manager gets there is not
            // warned.
            Build.Set(smoker, "cigarette", true);
            Build.Set(smoker, "cigaretteDelay", 0f);
            Assert.True(Host.RunUntil(() => iris.currentTarget == (SUPERCharacter.NPCIInteractable)smoker, 40));
            Object.Destroy(smoker.gameObject);
            Assert.True(Host.RunUntil(() => Build.Get<System.Action>(iris, "OnDestinationReached") == null, 20));
            Assert.True(Build.Get<float>(iris, "stopTime") <= 0);
        }
    }
}
