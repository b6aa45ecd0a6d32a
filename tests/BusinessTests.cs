/*
 * Plays whole sessions through a simulated player and host clock to check the station business:
 * buying the station, ordering on the tablet, a recurring delivery subscription, stocking the
 * shelf, refuelling, checkout, ratings and the till. Each test starts a fresh game, sets the money
 * it needs and then asserts exact balances, so any change in a price moves the expected sums. The
 * helpers build on each other: OpenApp, Row and Click work the tablet lists, CarWaitingForFuel
 * feeds AttachNozzle, and UseRegister plus Scan make up Serve. PlayerPrefs settings are written
 * before the game starts, and Host.Frame follows UI changes so the rebuilt lists are the ones
 * read.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The station business: buying it, ordering, stocking, refuelling, checkout, ratings, till.</summary>
    public class BusinessTests : GameTest
    {
        /// <summary>A new game with the tooltips off: the station is still for sale.</summary>
        static void NewGame(DifficultyManager.Difficulty difficulty = DifficultyManager.Difficulty.Medium)
        {
            PlayerPrefs.SetInt("ToolTips", 0);
            // Asserting the result stops the test here if the game cannot be created, rather than
            // at a later lookup into a world that was never built.
            Assert.True(Game.NewGame("Test", difficulty));
        }

        [Fact]
        public void HoldingEOnTheStationForSaleBuysIt()
        {
            NewGame();
            Money = 1000;
            Player.Face(World.forSaleSign.transform);
            Player.Hold(KeyCode.E, 2.5f);

            Assert.True(World.station.ownedByPlayer);
            Assert.False(World.forSaleSign.activeSelf);
            // The price is 500 scaled by the difficulty's order multiplier, compared to two
            // decimal places; starting from 1000, the balance must fall by exactly that amount.
            Assert.Equal(1000 - 500 * DifficultyManager.instance.GetOrderMultiplier(), Money, 2);
        }

        [Fact]
        public void BuyingTheStationWithoutTheMoneyIsRefused()
        {
            NewGame();
            Money = 100;
            Player.Face(World.forSaleSign.transform);
            Player.Hold(KeyCode.E, 2.5f);

            // With 100 in hand, which is below 500 times the multiplier, the purchase is refused
            // and the station, the sign and the balance all stay as they were.
            Assert.False(World.station.ownedByPlayer);
            Assert.True(World.forSaleSign.activeSelf);
            Assert.Equal(100, Money);
        }

        /// <summary>The list row (UIContent) under the list whose name text starts with the name.</summary>
        static UIContent Row(Transform list, string name) =>
            list.GetComponentsInChildren<UIContent>().First(r => r.nameText.text.StartsWith(name));

        /// <summary>Clicks the button of that name under the object and lets the UI rebuild.</summary>
        static void Click(Component parent, string name)
        {
            // The name must match the button's object name exactly; the extra frame lets the list
            // rebuild before the caller reads it again.
            Player.Click(parent.GetComponentsInChildren<Button>().First(b => b.name == name));
            Host.Frame();
        }

        /// <summary>Opens the tablet with Tab and the app by its icon.</summary>
        static void OpenApp(string app)
        {
            Player.Press(KeyCode.Tab);
            Player.Click(app);
        }

        /// <summary>The station open, with thieves off in the settings (delivered boxes stay put).</summary>
        void OpenStationWithoutThieves()
        {
            // The setting is written before OpenStation so that it is already in place when the
            // station opens.
            PlayerPrefs.SetInt("Thief", 0);
            OpenStation();
        }

        [Fact]
        public void OrderingGoodsOnTheTabletSendsACourierWithTheBoxes()
        {
            OpenStationWithoutThieves();
            Money = 1000;
            OpenApp("Shop");
            var shop = World.orderPanel;
            // The isOn setter raises onValueChanged, which filters the shop to that category; the
            // frame that follows lets the rows rebuild.
            shop.GetComponentsInChildren<Toggle>().First(t => t.name == "Market").isOn = true;
            Host.Frame();
            // Every row's label, cut at "(", must be a grocery name; for example "Water(5)"
            // becomes "Water".
            Assert.All(shop.content.GetComponentsInChildren<UIContent>(), r => Assert.Contains(r.nameText.text.Split('(')[0], World.prefabs.groceries.Select(g => g.groceryName)));
            // The text setter raises onValueChanged as well, so the search filters the rows; "Wat"
            // leaves only the Water row.
            shop.GetComponentInChildren<TMP_InputField>().text = "Wat";
            Host.Frame();
            Assert.Equal("Water(5)", shop.content.GetComponentsInChildren<UIContent>().Single().nameText.text);
            Click(Row(shop.content, "Water"), "Add");
            shop.GetComponentInChildren<TMP_InputField>().text = "Cola";
            Host.Frame();
            var cola = Row(shop.content, "Cola");
            // The slider picks the number of packs: 2 packs of Cola end up as 10 entries in the
            // cart, which means 5 per pack, the same count as the "(5)" in "Water(5)".
            cola.slider.value = 2;
            Click(cola, "Add");
            // Remove is clicked while Shift is held, and afterwards the cart holds only the 10
            // Colas, so the whole Water pack has been taken out.
            Host.Hold(KeyCode.LeftShift);
            Host.Frame();
            Click(Row(shop.shoppingCartContent, "Water"), "Remove");
            Host.Release(KeyCode.LeftShift);
            Assert.Equal(Enumerable.Repeat("Cola", 10), shop.shoppingCart);
            Player.Click("Order");

            // 10 × 1.2 + 50 = 62 is charged, so the balance goes from 1000 to 938.
            Assert.Equal(1000 - (10 * 1.2f + 50), Money, 2);
            Assert.True(Host.RunUntil(() => Box.boxes.Count > 0, 90));
            var box = Box.boxes.Single();
            Assert.Equal(("Cola", 10), (box.order.name, box.amount));
            // The box must land within 1 unit of the station's delivery spot.
            Assert.True(Vector3.Distance(box.transform.position, World.station.orderSpawnPointReference.position) < 1);
        }

        /// <summary>Runs the clock past midnight.</summary>
        static void PassADay()
        {
            // The day counter is read first and the clock is set to just before midnight; the loop
            // then runs until the counter goes up, for at most 5.
            int day = EnviroSkyMgr.instance.GetCurrentDay();
            EnviroSkyMgr.instance.SetTimeOfDay(23.99f);
            Assert.True(Host.RunUntil(() => EnviroSkyMgr.instance.GetCurrentDay() > day, 5));
        }

        [Fact]
        public void ZonamaExtraShipsHouseGoodsFreeAndFastAndIsChargedEveryThreeDays()
        {
            OpenStationWithoutThieves();
            Money = 1000;
            OpenApp("Shop");
            Player.Click("Buy Zonama Extra");
            Assert.True(OrderManager.instance.zanamaExtra);
            // The fee of 249.99 is taken as soon as the subscription is bought.
            Assert.Equal(1000 - 249.99f, Money, 2);

            var shop = World.orderPanel;
            shop.GetComponentsInChildren<Toggle>().First(t => t.name == "House").isOn = true;
            Host.Frame();
            Click(Row(shop.content, "Flowers"), "Add");
            Player.Click("Order");
            // Flowers cost 20 scaled by the order multiplier, and no other charge is added, unlike
            // the 50 in the tablet ordering test.
            float price = 20 * DifficultyManager.instance.GetOrderMultiplier();
            Assert.Equal(1000 - 249.99f - price, Money, 2);
            var home = GameManager.instance.houseItemPositionReference.position;
            // The box must appear within 1 unit of the house reference point in under 10, and the
            // test fails otherwise.
            Assert.True(Host.RunUntil(() => Box.boxes.Any(b => b.order.name == "Flowers" && Vector3.Distance(b.transform.position, home) < 1), 10));

            PassADay();
            PassADay();
            // After two days no further fee has been taken; the third day takes a second 249.99.
            Assert.Equal(1000 - 249.99f - price, Money, 2);
            PassADay();
            Assert.Equal(1000 - 2 * 249.99f - price, Money, 2);
            Player.Click("Cancel Zonama Extra");
            Assert.False(OrderManager.instance.zanamaExtra);

            // With the tablet put away, F on the box at home takes the flowers out.
            Player.Press(KeyCode.Escape);
            Player.Use(Box.boxes.Single(b => b.order.name == "Flowers"), KeyCode.F);
            // Unpacking the Flowers box creates at least one pickable of the Gift type.
            Assert.Contains(Object.FindObjectsOfType<Pickable>(), p => p.pickableType == PickableType.Gift);
        }

        [Fact]
        public void OrdersAndZonamaExtraAreRefusedWithoutTheMoney()
        {
            OpenStationWithoutThieves();
            Money = 50;
            OpenApp("Shop");
            Click(Row(World.orderPanel.content, "Cola"), "Add");
            Player.Click("Order");
            // With 50 in hand, ordering one pack of Cola is refused with this notice, and the cart
            // keeps its 5 entries.
            Assert.Equal("Not Enough Money", LastToast);
            Assert.Equal(5, World.orderPanel.shoppingCart.Count);
            Player.Click("Buy Zonama Extra");
            Assert.False(OrderManager.instance.zanamaExtra);
            // The subscription purchase is refused too, and the balance stays at exactly 50.
            Assert.Equal(50, Money);
        }

        /// <summary>A box of the order put down at the delivery spot, as the courier leaves it.</summary>
        static Box Delivered(string name, int amount)
        {
            var at = World.station.orderSpawnPointReference;
            // The box is placed at the delivery spot's position and rotation, the way a courier
            // drop is placed.
            var go = Object.Instantiate(GameManager.instance.cardboardBoxObject, at.position, at.rotation);
            var box = go.AddComponent<Box>();
            box.Initialize(OrderManager.instance.GetOrder(name), amount);
            go.GetComponent<Pickable>().pickableName = name;
            // The Placeable type and the order's name on the Pickable let the player pick the box
            // up and use it like a delivered one.
            go.GetComponent<Pickable>().pickableType = PickableType.Placeable;
            Host.Run(1);
            return box;
        }

        /// <summary>
        /// Counts the shelf's entries that equal the name; duplicates are separate entries, so 3
        /// Chips count as 3.
        /// </summary>
        static int OnShelf(string name) => World.shelf.groceryObjects.Count(g => g == name);

        [Fact]
        public void TakingItemsOutOfABoxAndPuttingThemOnTheShelf()
        {
            OpenStationWithoutThieves();
            var box = Delivered("Chips", 3);
            Player.Use(box, KeyCode.F);
            Host.Run(2);
            // F takes a single item out of the box, so 3 becomes 2 and one loose Chips appears.
            Assert.Equal(2, box.amount);
            var chips = GroceryObject.groceryObjects.Single(g => g.groceryName == "Chips" && g.GetComponent<Pickable>());

            // The box in hand stocks one item per press; G puts it down.
            Player.Use(box);
            Player.Use(World.shelf);
            // The shelf started with 2 Chips, so one press with the box in hand brings the count
            // to 3 and leaves 1 in the box.
            Assert.Equal(3, OnShelf("Chips"));
            Assert.Equal(1, box.amount);
            Player.Press(KeyCode.G);

            Player.Use(chips);
            Assert.Equal(chips.GetComponent<Pickable>(), Pickable.current);
            Player.Use(World.shelf);
            Assert.Equal(4, OnShelf("Chips"));
            // Putting the held loose item on the shelf also empties the hand.
            Assert.Null(Pickable.current);
        }

        /// <summary>
        /// This is the text of the most recent notification; Last throws if none has been sent.
        /// </summary>
        static string LastToast => Group3d.Notifications.Notifications.sent.Last().text;

        [Fact]
        public void TheShelfRefusesAProductOverItsCapAndAnythingWhenFull()
        {
            OpenStationWithoutThieves();
            var box = Delivered("Chips", 3);
            Player.Use(box);
            // Six Chips are the cap for one product, so a seventh is refused and both the shelf
            // and the box stay unchanged.
            World.shelf.groceryObjects = Enumerable.Repeat("Chips", 6).ToList();
            Player.Use(World.shelf);
            Assert.Equal("You cannot add more of this product", LastToast);
            Assert.Equal(6, World.shelf.groceryObjects.Count);
            Assert.Equal(3, box.amount);

            // 6 Chips plus 12 Candy gives 18, the shelf's total capacity, and the notice becomes
            // "Shelf Full" even though Chips are also at their cap.
            World.shelf.groceryObjects.AddRange(Enumerable.Repeat("Candy", 12));
            Player.Use(World.shelf);
            Assert.Equal("Shelf Full", LastToast);
            Assert.Equal(18, World.shelf.groceryObjects.Count);
            Assert.Equal(3, box.amount);
        }

        [Fact]
        public void TheShelfPanelTakesAndPutsBackItems()
        {
            OpenStationWithoutThieves();
            var shelf = World.shelf;
            Player.Use(shelf);
            var panel = UIManager.instance.shelfPanel;
            Assert.True(panel.gameObject.activeSelf);
            // The shelf starts with 8 of its 18 slots used, among them 2 Chips and 2 Candy.
            Assert.Equal("8/18", panel.storageText.text);

            Click(Row(panel.content, "Chips"), "Take");
            Assert.Equal(1, OnShelf("Chips"));
            Host.Hold(KeyCode.LeftShift);
            Host.Frame();
            // Take with Shift held removes all of the Candy, so 0 remain on the shelf and the row
            // shows the 2 taken out.
            Click(Row(panel.content, "Candy"), "Take");
            Host.Release(KeyCode.LeftShift);
            Assert.Equal(0, OnShelf("Candy"));
            Assert.Equal("(2)", Row(panel.content, "Candy").secondDescriptionText.text);
            // The loose groceries are 1 Chips and 2 Candy, 3 in all.
            Assert.Equal(3, GroceryObject.groceryObjects.Count(g => g.GetComponent<Pickable>()));

            Click(Row(panel.content, "Chips"), "Add");
            Assert.Equal(2, OnShelf("Chips"));
            Assert.Equal("(0)", Row(panel.content, "Chips").secondDescriptionText.text);
            // 8 − 1 Chips − 2 Candy + 1 Chips = 6 of 18 slots used.
            Assert.Equal("6/18", panel.storageText.text);

            // Ctrl adds up to the product's cap (6) and stops there with one notice.
            Delivered("Chips", 10);
            // Initialize rebuilds the panel so it sees the 10 Chips just delivered.
            panel.Initialize(shelf);
            int sent = Group3d.Notifications.Notifications.sent.Count;
            Host.Hold(KeyCode.LeftControl);
            Host.Frame();
            Click(Row(panel.content, "Chips"), "Add");
            Host.Release(KeyCode.LeftControl);
            Assert.Equal(6, OnShelf("Chips"));
            // Only notifications sent after the count taken before the click are checked; Ctrl
            // filling Chips from 2 up to the cap of 6 gives exactly one notice.
            Assert.Single(Group3d.Notifications.Notifications.sent.Skip(sent));

            // These setters raise their events, which write the shelf's own fields; the dropdown
            // value is clamped to the last option, so 3 needs at least 4 options.
            panel.itemSelectionDropdown.value = 3;
            panel.cashierCanFillToggle.isOn = false;
            Assert.Equal(3, shelf.selectedItemIndex);
            Assert.False(shelf.cashierCanFill);
        }

        /// <summary>Runs until a car stands at a pump with its customer waiting for fuel.</summary>
        static StationCar CarWaitingForFuel()
        {
            // Waits up to 90 for any pump with a car whose customer waits for fuel, then returns
            // the first such car.
            Assert.True(Host.RunUntil(() => World.station.pumps.Any(p => p.currentCar && p.currentCar.customer
                && p.currentCar.customer.stationCustomerStatus == StationCustomerStatus.WaitingFuel), 90));
            return World.station.pumps.First(p => p.currentCar && p.currentCar.customer.stationCustomerStatus == StationCustomerStatus.WaitingFuel).currentCar;
        }

        /// <summary>Holds E on the dispenser's nozzle nearest the car, then on the car.</summary>
        static PumpHand AttachNozzle(StationCar car)
        {
            // Picks the nozzle closest to the car; holding E on it puts it in hand, and holding E
            // while facing the car attaches it.
            var nozzle = World.nozzles.OrderBy(n => Vector3.Distance(n.transform.position, car.transform.position)).First();
            Player.Face(nozzle);
            Player.Hold(KeyCode.E, 1.2f);
            Assert.Equal(nozzle, PumpHand.current);
            Player.Face(car, 2.5f);
            Player.Hold(KeyCode.E, 1.2f);
            Assert.True(nozzle.activated);
            return nozzle;
        }

        [Fact]
        public void RefuellingACarWithThePumpNozzle()
        {
            OpenStationWithoutThieves();
            var car = CarWaitingForFuel();
            float need = car.requiredFuel, fuel = World.station.fuel;
            var nozzle = AttachNozzle(car);
            Assert.True(Host.RunUntil(() => car.requiredFuel <= 0, 90));
            // The payout is the fuel needed times the price per gallon; for example, 10 gallons at
            // 3 give 30.
            Assert.Equal(need * World.station.fuelPricePerGallon, car.payout, 2);
            // The station's stock drops by the fuel needed times fuelDecreaseRate, checked to one
            // decimal place.
            Assert.Equal(fuel - need * World.station.fuelDecreaseRate, World.station.fuel, 1);

            Player.Face(car, 2.5f);
            // Holding E on a car that is already full puts the nozzle back in hand; using the pump
            // then hangs it up and returns it to its parent.
            Player.Hold(KeyCode.E, 1.2f);
            Assert.Equal(nozzle, PumpHand.current);
            Player.Use(World.gasPump);
            Assert.Null(PumpHand.current);
            Assert.False(nozzle.activated);
            Assert.Equal(nozzle.baseNozzleParent, nozzle.transform.parent);
            // Collisions between the car and the pump are on again once the nozzle is hung up.
            Assert.False(Physics.GetIgnoreCollision(car.GetComponent<Collider>(), World.gasPump.GetComponentInChildren<Collider>()));

            // The driver pays for the fuel and whatever they picked at the register (after the
            // walk-ins ahead of them).
            var driver = car.customer;
            while (Host.RunUntil(World.register.Usable, 90) && World.register.groceryLines[0].stationCustomer != driver) Serve();
            Assert.Equal(driver, World.register.groceryLines[0].stationCustomer);
            // The fuel payout is read before serving, and the grocery price is added to it.
            float payout = car.predictedPayout;
            Money = 100;
            Serve();
            Assert.Equal(100 + payout + Price(driver.selectedRealGroceries), Money, 2);
            // It drives off, out or on to a service it wants.
            Assert.True(Host.RunUntil(() => car.stationCarStatus > StationCarStatus.Idle, 60));
        }

        [Fact]
        public void TheNozzleStaysOnACarUntilItIsFull()
        {
            OpenStationWithoutThieves();
            var car = CarWaitingForFuel();
            var nozzle = AttachNozzle(car);
            Host.Run(5);
            Player.Face(car, 2.5f);
            // After only 5 of filling, holding E on the car leaves the nozzle attached: the hand
            // stays empty and the car keeps filling.
            Player.Hold(KeyCode.E, 1.2f);

            Assert.Null(PumpHand.current);
            Assert.True(nozzle.activated);
            Assert.True(car.filling);
        }

        /// <summary>Runs until a walk-in customer waits at the front of the register's queue.</summary>
        static StationCustomer WalkInAtTheRegister()
        {
            var front = World.register.groceryLines[0];
            // A walk-in is a customer without a car. The wait ends when that customer is paying at
            // the front slot and the register is usable, or after 120.
            Assert.True(Host.RunUntil(() => front.stationCustomer && !front.stationCustomer.stationCar
                && front.stationCustomer.stationCustomerStatus == StationCustomerStatus.Paying && World.register.Usable(), 120));
            return front.stationCustomer;
        }

        /// <summary>Stands at the cashier's place and presses E on the counter.</summary>
        static void UseRegister()
        {
            Player.Stand(World.register.cashierPositionReference.position);
            Player.LookAt(Player.Centre(World.register));
            Player.Press(KeyCode.E);
            Host.Run(1);
        }

        /// <summary>
        /// Drags the grocery on the counter with the mouse into the register's scanner: the item
        /// follows the point one metre in front of the camera along the mouse ray, at carry height.
        /// </summary>
        static void Scan(Rigidbody grocery)
        {
            var camera = Camera.main;
            // The mouse is put 0.05 above the grocery's centre on screen and held for one frame to
            // grab the item.
            Host.SetMousePosition(camera.WorldToScreenPoint(grocery.position + Vector3.up * 0.05f));
            Host.Hold(KeyCode.Mouse0);
            Host.Frame();
            Transform c = camera.transform;
            Vector3 d = World.register.GetComponent<BoxCollider>().bounds.center - c.position - c.forward;
            // The target point is the camera's position + forward + a·right + b·up, with a and b
            // chosen so its x and z equal the scanner's centre. This is a 2×2 system on x and z
            // solved by Cramer's rule; det is the x–z cross product of right and up, and it is
            // non-zero only while the camera looks down or up.
            float det = c.right.x * c.up.z - c.up.x * c.right.z;
            float a = (d.x * c.up.z - c.up.x * d.z) / det, b = (c.right.x * d.z - d.x * c.right.z) / det;
            Host.SetMousePosition(camera.WorldToScreenPoint(c.position + c.forward + c.right * a + c.up * b));
            // Waits up to 3 for the grocery's mass to exceed 10; the result is not asserted, so
            // the drag simply ends after the wait.
            Host.RunUntil(() => grocery.mass > 10, 3);
            Host.Release(KeyCode.Mouse0);
            Host.Frame();
        }

        /// <summary>At the register: scans every grocery on the counter, holds E to complete, and leaves with E.</summary>
        static void Serve()
        {
            UseRegister();
            // The list is copied because scanning empties spawnedGroceries, as
            // CheckingOutAWalkInCustomer asserts.
            foreach (var grocery in World.register.spawnedGroceries.ToList()) Scan(grocery);
            // Holding E completes the sale and the press that follows leaves the register, so no
            // register is in use afterwards.
            Player.Hold(KeyCode.E, 1.5f);
            Player.Press(KeyCode.E);
            Assert.Null(CashRegister.IsUsing);
        }

        static float Price(IEnumerable<string> groceries) =>
            groceries.Sum(g => GroceryManager.instance.GetGroceryData(g).price);

        [Fact]
        public void CheckingOutAWalkInCustomer()
        {
            OpenStationWithoutThieves();
            var customer = WalkInAtTheRegister();
            // The purchase list is copied before serving, so the expected sum does not depend on
            // what the customer holds afterwards.
            var bought = customer.selectedRealGroceries.ToList();
            Money = 100;
            Serve();

            Assert.Equal(100 + Price(bought), Money, 2);
            Assert.Empty(World.register.spawnedGroceries);
            Assert.True(Host.RunUntil(() => customer.stationCustomerStatus == StationCustomerStatus.Returning, 10));
            Assert.True(customer.transform.Find("Paper Bag").gameObject.activeSelf);
        }

        [Fact]
        public void TheSaleCannotBeCompletedBeforeEverythingIsScanned()
        {
            OpenStationWithoutThieves();
            var customer = WalkInAtTheRegister();
            Money = 100;
            UseRegister();
            Assert.Equal(World.register, CashRegister.IsUsing);
            // Holding E with nothing scanned leaves the register without a sale: no money is
            // taken, the price stays 0 and the customer keeps paying.
            Player.Hold(KeyCode.E, 1.5f);

            Assert.Null(CashRegister.IsUsing);
            Assert.Equal(100, Money);
            Assert.Equal(0, World.register.currentPrice);
            Assert.Equal(StationCustomerStatus.Paying, customer.stationCustomerStatus);
        }

        [Fact]
        public void AServedCustomerRatesTheStationAndRaisesItsReputation()
        {
            // An easy game's customers start kinder; a decoration in the market pleases them.
            PlayerPrefs.SetInt("Thief", 0);
            NewGame(DifficultyManager.Difficulty.Easy);
            // Ownership is set directly rather than bought, so the test does not depend on the
            // purchase price.
            World.station.ownedByPlayer = true;
            World.station.purchaseable = false;
            Object.Instantiate(World.prefabs.items["Cat Decoration"], new Vector3(-3, 0, 16), Quaternion.identity);
            var reputation = ReputationManager.instance;
            int required = reputation.requiredExp;
            // Exp is one below the threshold, so any rating tips the station into level 1.
            reputation.exp = required - 1;
            WalkInAtTheRegister();
            Serve();

            Assert.True(Host.RunUntil(() => reputation.ratings.Count > 0, 10));
            var rating = reputation.ratings.Single();
            Assert.InRange(rating.ratingAmount, 1, 5);
            // Each star is worth 4 to 6 exp, so a 3-star rating gives 12 to 18.
            Assert.InRange(rating.exp, rating.ratingAmount * 4, rating.ratingAmount * 6);
            // The exp goes back to 0 on levelling up, and the surplus above the threshold is not
            // carried over.
            Assert.Equal((1, 0), (reputation.level, reputation.exp));
            // The next threshold is the old one × 3 × the reputation multiplier, rounded; for
            // example 10 × 3 × 1 = 30.
            Assert.Equal(Mathf.RoundToInt(required * 3 * DifficultyManager.instance.GetReputationExpMultiplier()), reputation.requiredExp);
            Assert.Equal(2, World.station.MaxWorkerCount());
            Assert.Contains(("Maximum number of employees increased", Group3d.Notifications.NotificationType.Default), Group3d.Notifications.Notifications.sent);

            // The ratings panel lists the newest first; a chat viewer's rating can be deleted.
            reputation.ratings.Add(new Rating { from = "Viewer", message = "nice pumps", ratingAmount = 5, fromTwitch = true });
            OpenApp("Ratings");
            var rows = World.ratingPanel.content.GetComponentsInChildren<UIContent>();
            Assert.Equal(new[] { "Viewer", rating.from }, rows.Select(r => r.nameText.text));
            Assert.All(reputation.ratings, r => Assert.True(r.isReaded));
            Click(rows[0], "Delete");
            // Deleting the first row removes only the viewer's rating.
            Assert.Equal(new[] { rating }, reputation.ratings);
            Assert.Single(World.ratingPanel.content.GetComponentsInChildren<UIContent>());
        }

        [Fact]
        public void HoldingFOnTheTillCollectsItsCash()
        {
            // Thieves are left on here, since this test only empties the till.
            OpenStation();
            World.station.moneyInCash = 120;
            Money = 50;
            Player.Stand(World.register.cashierPositionReference.position);
            Player.LookAt(Player.Centre(World.till));
            Player.Hold(KeyCode.F, 1.5f);

            // The till's 120 is added to the 50 in hand, giving 170, and the till is left at 0.
            Assert.Equal(170, Money, 2);
            Assert.Equal(0, World.station.moneyInCash);
        }
    }
}
