/*
 * Tests the side activities around the station: cars and antiques bought and sold, driving, coins,
 * cases, blackjack, shops and services, family members, mail, market events and chat integration.
 * The constructor clears static lists and timers that outlive a scene, so one test's
 * notifications, listings, bus timestamp or table user never reach the next. Small helpers open
 * tablet apps, find rows by their name text, pick dialogue choices and make offers. Talk, Choose,
 * Bargain and LastLine all read the one dialogue panel, so they act on whatever conversation is
 * open. Money is set before each case, and results are checked against it and against
 * Notifications.sent.
 */
using System.Linq;
using Example;
using Group3d.Notifications;
using GleyTrafficSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Trade and side activities (T1–T9): cars and antiques, driving, crypto, cases, blackjack,
    /// shops and services, family, mail, events and Twitch.
    /// </summary>
    public class TradeTests : GameTest
    {
        /// <summary>
        /// xUnit creates a new instance for every fact, so these resets run before each test in the
        /// class.
        /// </summary>
        public TradeTests()
        {
            // What earlier tests left in the game's static lists and timers.
            Notifications.sent.Clear();
            // Notifications.sent is cleared too, so Sent only sees this test's notices.
            CarStatus.OnSellCarsByPlayer.Clear();
            // −100 puts the last bus interaction well before any test's start.
            BusStationUIPanel.lastInteractTime = -100;
            // Null means no one is using the card table.
            Poker.IsUsing = null;
        }

        /// <summary>A new game with the tooltips (so the tutorial counts as done) and thieves off.</summary>
        static void NewGame()
        {
            // PlayerPrefs are set before NewGame so the new run reads them: tooltips off marks the
            // tutorial done, and Thief 0 keeps thieves away.
            PlayerPrefs.SetInt("ToolTips", 0);
            PlayerPrefs.SetInt("Thief", 0);
            Assert.True(Game.NewGame("Test", DifficultyManager.Difficulty.Medium));
        }

        static void OpenApp(string app)
        {
            Player.Press(KeyCode.Tab);
            Player.Click(app);
            // One frame after the click lets the app's panel update before callers search its
            // rows.
            Host.Frame();
        }

        static void CloseTablet()
        {
            // Deactivating the tablet closes it at once; Tab from inside an app would only return
            // to the home screen.
            World.tablet.gameObject.SetActive(false);
            Host.Frame();
        }

        /// <summary>
        /// Takes the first row whose name text starts with the given text, so a brand matches a
        /// longer row name; throws if none matches.
        /// </summary>
        static UIContent Row(Transform list, string name) =>
            list.GetComponentsInChildren<UIContent>().First(r => r.nameText.text.StartsWith(name));

        static void Click(UIContent row) => Player.Click(row.GetComponent<Button>());

        /// <summary>
        /// Matches on the button's object name, not its label, and takes the first match.
        /// </summary>
        static void Click(Component parent, string name) =>
            Player.Click(parent.GetComponentsInChildren<Button>().First(b => b.name == name));

        /// <summary>Steps in front of the person and uses them.</summary>
        static void UseFromFront(Component person, KeyCode key = KeyCode.E)
        {
            // Two metres along the person's forward axis, so the player stands on the side they
            // face.
            Player.Stand(person.transform.position + person.transform.forward * 2);
            Player.Use(person, key);
        }

        static DialoguePanelUI Talk => UIManager.instance.dialoguePanelUI;

        /// <summary>Clicks the dialogue's choice with that text.</summary>
        static void Choose(string text)
        {
            // Last is taken because earlier lines and choices stay in the panel, so the newest
            // matching choice is at the bottom.
            var choice = Talk.content.GetComponentsInChildren<UIContent>().Last(c => c.descriptionText && c.descriptionText.text == text);
            Player.Click(choice.GetComponent<Button>());
            Host.Frame();
        }

        /// <summary>Opens the bargain row and offers the amount.</summary>
        static void Bargain(int amount)
        {
            Choose("Let's bargain");
            // The newest row with an input field is the offer row just opened.
            var row = Talk.content.GetComponentsInChildren<UIContent>().Last(c => c.inputField);
            row.inputField.text = amount.ToString();
            Click(row, "Offer");
            Host.Frame();
        }

        /// <summary>The line the NPC said last.</summary>
        static string LastLine => Talk.content.GetComponentsInChildren<UIContent>()
            .Last(c => c.descriptionText && c.name.StartsWith("NPC Line")).descriptionText.text;

        // ---- T1 cars and antiques ----

        [Fact]
        public void BuyingAListedCarMarksItOnTheMapAndFBuysIt()
        {
            NewGame();
            var car = World.carLot[0];
            // Price plus 100, so a completed purchase leaves exactly 100.
            Money = car.price + 100;
            OpenApp("Trade");
            // Clicking the listed car's row only marks it on the minimap; the purchase happens
            // with F at the car.
            Click(Row(World.tradePanel.buyContent, car.brand));
            Assert.True(car.minimapItem.enabled);
            Assert.Equal(car.transform.position, World.minimap.marker.position);
            CloseTablet();

            Player.Use(car, KeyCode.F);
            Assert.True(car.ownedByPlayer);
            Assert.Equal(100, Money);
            // The price paid is kept as purchasePrice, and the car leaves the list of cars for
            // sale.
            Assert.Equal(car.price, car.purchasePrice);
            Assert.DoesNotContain(car, CarStatus.OnSellCars);
        }

        [Fact]
        public void BuyingACarWithoutTheMoneyIsRefused()
        {
            NewGame();
            var car = World.carLot[0];
            // One short of the price: the row click is refused with a notice, and F at the car
            // buys nothing.
            Money = car.price - 1;
            OpenApp("Trade");
            Click(Row(World.tradePanel.buyContent, car.brand));
            Assert.False(car.minimapItem.enabled);
            Assert.True(Sent("Not Enough Money"));
            CloseTablet();

            Player.Use(car, KeyCode.F);
            Assert.False(car.ownedByPlayer);
            Assert.Equal(car.price - 1, Money);
        }

        /// <summary>
        /// Lists the family car, or the owned car of the brand given, with a header and an asking
        /// price on the trade panel.
        /// </summary>
        static void ListFamilyCar(string header, string price, string brand = "Volta")
        {
            OpenApp("Trade");
            // Sell rows are found by brand; clicking one opens the vehicle detail panel.
            Click(Row(World.tradePanel.sellContent, brand));
            var detail = World.tradePanel.vehicleDetailUI;
            Assert.True(detail.gameObject.activeSelf);
            // Header and price are written straight into the detail texts that Post reads.
            detail.headerText.text = header;
            detail.priceText.text = price;
            Click(detail, "Post");
            CloseTablet();
        }

        /// <summary>Waits for a buyer standing at the thing for sale and talks to them.</summary>
        static Buyer TalkToBuyer(Component forSale)
        {
            Buyer buyer = null;
            // A buyer counts only once it is usable and within 4 m of the item for sale.
            Assert.True(Host.RunUntil(() => (buyer = Object.FindObjectOfType<Buyer>()) && buyer.Usable()
                && Vector3.Distance(buyer.transform.position, forSale.transform.position) < 4, 90));
            // From the side away from what the buyer came for.
            var away = buyer.transform.position - forSale.transform.position;
            // Flattened to the ground plane; if buyer and item stand almost on one spot (squared
            // distance under 0.1), the point behind the buyer is used instead.
            away.y = 0;
            if (away.sqrMagnitude < 0.1f) away = -buyer.transform.forward;
            Player.Stand(buyer.transform.position + away.normalized * 3);
            Player.Use(buyer);
            // Using the buyer must open the dialogue panel.
            Assert.True(Talk.gameObject.activeSelf);
            return buyer;
        }

        [Fact]
        public void ListingYourCarBringsABuyerWhoPaysTheHaggledPrice()
        {
            NewGame();
            var car = World.familyCar;
            Player.Stand(car.transform.position + new Vector3(-4, 0, -4));
            Money = 0;
            ListFamilyCar("Reliable family car", "2400");
            // Posting copies the price and header onto the car, lists it among the player's cars
            // and shows its for-sale marker.
            Assert.Equal(2400, car.overridePrice);
            Assert.Equal("Reliable family car", car.header);
            Assert.Contains(car, CarStatus.OnSellCarsByPlayer);
            Assert.True(car.onSaleVisualObject.activeSelf);

            TalkToBuyer(car);
            Assert.Equal(2400, Talk.arg0);
            int offer = Talk.arg1;
            // arg0 carries the asking price and arg1 the buyer's offer, which must lie between 91%
            // and 98% of 2400, that is 2184 to 2352.
            Assert.InRange(offer, 2400 * 0.91f, 2400 * 0.98f);
            // Asks 5% above the offer in integer arithmetic; an offer of 2300 gives 2415.
            int ask = offer * 105 / 100;
            Bargain(ask);

            // The counter-ask is accepted: money equals the ask, and the car is sold, hidden and
            // the buyer gone.
            Assert.Equal(ask, Money);
            Assert.False(car.ownedByPlayer);
            Assert.False(car.gameObject.activeSelf);
            Assert.Null(Object.FindObjectOfType<Buyer>());

            // A bought pickup sells too: its buyer waits clear of it and is talked to from outside.
            var pickup = World.carLot[1];
            // With exactly its price, F buys the pickup, which is then listed under its brand.
            Money = pickup.price;
            Player.Use(pickup, KeyCode.F);
            ListFamilyCar("Work pickup", "3800", "Ridge");
            TalkToBuyer(pickup);

            // Leaving for the menu takes the listed car off the player's listings.
            Host.LoadScene("Menu");
            // Loading the menu scene empties the player's listings.
            Assert.Empty(CarStatus.OnSellCarsByPlayer);
        }

        [Fact]
        public void AnEmptyHeaderOrATooHighAskIsRefused()
        {
            NewGame();
            var car = World.familyCar;
            Player.Stand(car.transform.position + new Vector3(-4, 0, -4));
            Money = 0;
            // An empty header is not posted, so the car is not listed.
            ListFamilyCar("", "2400");
            Assert.DoesNotContain(car, CarStatus.OnSellCarsByPlayer);

            // The refused post leaves the detail panel open, so it is closed before listing again.
            World.tradePanel.vehicleDetailUI.gameObject.SetActive(false);
            ListFamilyCar("Reliable family car", "2400");
            var buyer = TalkToBuyer(car);
            // Twice the buyer's offer is rejected: the bad-bargain line, one bad count, no money
            // and the car still owned.
            Bargain(Talk.arg1 * 2);
            Assert.Equal("BuyerBargainBad", LastLine);
            Assert.Equal(1, buyer.dialogue.badCounter);
            Assert.Equal(0, Money);
            Assert.True(car.ownedByPlayer);
        }

        [Fact]
        public void AnAntiqueBoughtFromItsSellerSellsToABuyerAtTheWarehouse()
        {
            // Thieves are turned off before OpenStation, which does not go through NewGame.
            PlayerPrefs.SetInt("Thief", 0);
            OpenStation();
            // The seller's pickup keeps what it cost, for its listing.
            var pickup = World.carSeller.carForSale;
            // 1000 plus the pickup's price, so buying it leaves 1000 and records its
            // purchasePrice.
            Money = 1000 + pickup.price;
            UseFromFront(World.carSeller);
            Choose("I'll take it");
            Assert.Equal((1000f, pickup.price), (Money, pickup.purchasePrice));
            var antique = World.antique;
            UseFromFront(World.antiqueSeller);
            Assert.Equal(300, Talk.arg0);
            Bargain(280);
            // The antique's asking price is 300; an offer of 280 is accepted, leaving 1000 − 280 =
            // 720.
            Assert.Equal(720, Money);
            Assert.True(antique.ownedByPlayer);
            Assert.Null(World.antiqueSeller.antiqueForSale);

            // Carried to the station's warehouse and put down there: the trade panel lists it.
            Host.Run(1);
            // Picking up the antique makes it Pickable.current.
            Player.Use(antique);
            Assert.Equal(antique.GetComponent<Pickable>(), Pickable.current);
            // Three metres behind the warehouse customer position on z, where G drops the antique.
            Player.Stand(World.station.warehouseCustomerPositionReference.position + new Vector3(0, 0, -3));
            Host.Run(1);
            Player.Press(KeyCode.G);
            Host.Run(1);
            OpenApp("Trade");
            // The antique's row on the antique sell list lists it, shows its marker and marks it
            // on the minimap.
            Click(Row(World.tradePanel.antiqueSellContent, "Old Vase"));
            Assert.True(antique.onSaleVisualObject.activeSelf);
            Assert.Equal(antique.transform.position, World.minimap.marker.position);
            CloseTablet();

            TalkToBuyer(antique);
            Assert.Equal(300, Talk.arg0);
            int offer = Talk.arg1;
            Choose("Accept the offer");
            Host.Frame();
            // Accepting the buyer's offer adds it to 720 and destroys the antique.
            Assert.Equal(720 + offer, Money);
            Assert.True(antique == null);
        }

        [Fact]
        public void ASellerRefusesALowOfferAndAnEmptyPurse()
        {
            NewGame();
            Money = 1000;
            UseFromFront(World.antiqueSeller);
            // 200 against an asking price of 300 gets the seller's bad-bargain line and no sale.
            Bargain(200);
            Assert.Equal("SellerBargainBad", LastLine);
            Assert.False(World.antique.ownedByPlayer);

            // A reply of two lines, come back to in the same talk, is played from its first line.
            var talk = World.antiqueSeller.dialogue;
            // Dialogue 3 gets a two-line reply whose second line is dialogue 1's first entry.
            talk.dialogues[3].dialogueEntries = new[] { new DialogueEntry { text = "SellerBargainExtraBad", choices = new DialogueChoice[0] }, talk.dialogues[1].dialogueEntries[0] };
            Bargain(200);
            Bargain(200);
            Bargain(200);
            Assert.True(Talk.gameObject.activeSelf);
            // After three more low offers the talk stays open, ending on the bad-bargain line.
            Assert.Equal("SellerBargainBad", LastLine);

            Choose("No thanks");
            // No thanks ends the talk.
            Assert.False(Talk.gameObject.activeSelf);
            Money = 100;
            UseFromFront(World.antiqueSeller);
            Choose("I'll take it");
            // With 100, taking the antique is refused with a notice and money stays at 100.
            Assert.True(Sent("Not Enough Money"));
            Assert.False(World.antique.ownedByPlayer);
            Assert.Equal(100, Money);
        }

        // ---- T2 driving ----

        /// <summary>Stands 3 m to the car's right and presses E on it.</summary>
        static PlayerCar GetIn(CarStatus car)
        {
            // Three metres along the car's right axis, then E on the car gets in.
            Player.Stand(car.transform.position + car.transform.right * 3);
            Player.Use(car);
            return car.GetComponent<PlayerCar>();
        }

        static T Lights<T>(CarStatus car, string field) => Build.Get<T>(car.GetComponent<VehicleLightsComponent>(), field);

        [Fact]
        public void DrivingYourCarSteersBrakesUsesFuelAndShowsTheDashboard()
        {
            NewGame();
            var car = World.familyCar;
            var dashboard = UIManager.instance.vehicleDashboardUI;
            var drive = GetIn(car);
            // Getting in turns on the chase camera, makes it the main camera and shows the
            // dashboard.
            Assert.True(CameraFollow.instance.enabled);
            Assert.Equal(CameraFollow.instance.carCamera, Camera.main);
            Assert.True(dashboard.gameObject.activeSelf);

            // The mouse orbits the chase view by the same step for each frame it moves.
            float orbit = Build.Get<float>(CameraFollow.instance, "rightOffset");
            // Orbit offset and frame count are recorded before one second of Mouse X at 1.
            int frame = Time.frameCount;
            Host.SetAxis("Mouse X", 1);
            Host.Run(1);
            Host.SetAxis("Mouse X", 0);
            float step = Time.fixedDeltaTime * 70 * SlimUI.ModernMenu.UISettingsManager.sliderValueSensitivity;
            // Each frame adds fixedDeltaTime × 70 × sensitivity, so the expected offset is start +
            // frames × step, checked to 2 decimals; at 0.02 and sensitivity 1 that is 1.4 per
            // frame.
            Assert.Equal(orbit + (Time.frameCount - frame) * step, Build.Get<float>(CameraFollow.instance, "rightOffset"), 2);

            var start = car.transform.position;
            Host.SetAxis("Vertical", 1);
            Host.Run(4);
            Host.SetAxis("Vertical", 0);
            Host.Frame();
            // Four seconds of throttle must move the car more than 5 m along its own forward axis.
            Assert.True(Vector3.Dot(car.transform.position - start, car.transform.forward) > 5);
            // Fuel drops from its start to about 99.6, compared to one decimal.
            Assert.Equal(99.6f, drive.fuel, 1);
            // The dashboard shows speed in m/s × 3.6 × 1.5, rounded; 10 m/s reads "54".
            Assert.Equal((drive.rb.velocity.magnitude * 3.6f * 1.5f).ToString("0"), dashboard.kmhText.text);
            // While driving, the player is held about 1 m above the car's origin.
            Assert.True(Vector3.Distance(World.player.transform.position, car.transform.position + Vector3.up) < 0.5f);

            // H turns on the main lights and 1 sets the left blinker, each read from the car's
            // light component.
            Player.Press(KeyCode.H);
            Player.Press(KeyCode.Alpha1);
            Assert.True(Lights<bool>(car, "mainLights"));
            Assert.Equal(BlinkType.BlinkLeft, Lights<BlinkType>(car, "blinker"));

            float yaw = car.transform.eulerAngles.y;
            Host.SetAxis("Horizontal", 1);
            Host.Run(1);
            Host.SetAxis("Horizontal", 0);
            // One second of right steering must turn the yaw by between 5 and 180 degrees.
            Assert.InRange(Mathf.DeltaAngle(yaw, car.transform.eulerAngles.y), 5, 180);

            // Holding Space brakes to under 0.1 m/s within 5 s with the brake lights on.
            Host.Hold(KeyCode.Space);
            Assert.True(Host.RunUntil(() => drive.rb.velocity.magnitude < 0.1f, 5));
            Assert.True(Lights<bool>(car, "brakeLights"));
            Host.Release(KeyCode.Space);

            // Holding R levels a car rolled a little the short way, not over its roof.
            car.transform.eulerAngles = new Vector3(0, car.transform.eulerAngles.y, -5);
            // Rolled −5 degrees, holding R for 0.2 s must leave the roll between −5 and 0, not
            // flipped the long way round.
            Player.Hold(KeyCode.R, 0.2f);
            Assert.InRange(Mathf.DeltaAngle(0, car.transform.eulerAngles.z), -5, 0);

            // E gets out: the chase camera and dashboard go off, and the player stands within 3 m
            // of the car.
            Player.Press(KeyCode.E);
            Assert.False(CameraFollow.instance.enabled);
            Assert.False(dashboard.gameObject.activeSelf);
            Assert.Equal(World.camera, Camera.main);
            Assert.True(Vector3.Distance(World.player.transform.position, car.transform.position) < 3);
        }

        [Fact]
        public void AFuelCanRefillsYourCarButAnEmptyOneDoesNot()
        {
            NewGame();
            var drive = World.familyCar.GetComponent<PlayerCar>();
            drive.fuel = 20;
            Player.Stand(World.familyCar.transform.position + World.familyCar.transform.right * 3);
            var t = World.player.transform;
            // The can is spawned one metre in front of the player, and one frame is run before it
            // is picked up.
            var can = Object.Instantiate(World.prefabs.fuelCan, t.position + t.forward, Quaternion.identity).GetComponent<FuelCan>();
            Host.Frame();
            Player.Use(can);
            Assert.Equal(can.GetComponent<Pickable>(), Pickable.current);

            // Using the car with an empty can keeps fuel at 20 and does not enter the car.
            Player.Use(World.familyCar);
            Assert.Equal(20, drive.fuel);
            Assert.False(CameraFollow.instance.enabled);

            can.amount = 30;
            Player.Press(KeyCode.E);
            // With 30 in the can, E leaves the car at 100 fuel and the can at 0.
            Assert.Equal(100, drive.fuel);
            Assert.Equal(0, can.amount);
        }

        [Fact]
        public void HittingAStationCarBillsAPenalty()
        {
            PlayerPrefs.SetInt("Thief", 0);
            OpenStation();
            // Waits for a car stable at a pump, then uses it as the target.
            Assert.True(Host.RunUntil(() => World.station.pumps.Any(p => p.currentCar && p.currentCar.Stable()), 90));
            var target = World.station.pumps.First(p => p.currentCar && p.currentCar.Stable()).currentCar.transform;
            var car = World.familyCar;
            // The family car is set 20 m behind the target with its rotation; the rigidbody
            // position is set too so physics agrees.
            car.transform.SetPositionAndRotation(target.position - target.forward * 20, target.rotation);
            car.GetComponent<Rigidbody>().position = car.transform.position;
            GetIn(car);
            Host.SetAxis("Vertical", 1);
            // Driving straight on must add a penalty bill within 15 s.
            Assert.True(Host.RunUntil(() => BillsManager.bills.Any(b => b.billType == BillsManager.BillType.Penalty), 15));
            Host.SetAxis("Vertical", 0);
            // The single penalty bill is for 75.
            Assert.Equal(75, BillsManager.bills.Single(b => b.billType == BillsManager.BillType.Penalty).payout);
        }

        // ---- T3 crypto ----

        [Fact]
        public void MiningGivesOneCoinPerPeriodAndCoinsTradeAtTheirPrice()
        {
            NewGame();
            Money = 100;
            // A steady coin worth 0.1: one mined every 40 s.
            var mined = CoinManager.instance.coins[0];
            // Coin 0 is pinned at 0.1 with zero change rate so its value cannot move.
            mined.value = mined.oldValue = 0.1f;
            mined.changeRateMin = mined.changeRateMax = 0;
            OpenApp("Crypto");
            // Dropdown entry 1 sets selectedCoinToMine to 1, which mines coins[0].
            World.miningPanel.miningDropdown.value = 1;
            Assert.Equal(1, CoinManager.instance.selectedCoinToMine);
            Assert.True(Host.RunUntil(() => mined.haveAmount == 1, 50));
            float first = Time.time;
            Assert.True(Host.RunUntil(() => mined.haveAmount == 2, 50));
            // Time between the first and second mined coin must be 39 to 42 s.
            Assert.InRange(Time.time - first, 39, 42);

            var coin = CoinManager.instance.coins[2];
            float bought = coin.value;
            Click(Row(World.miningPanel.content, coin.name), "Buy");
            Assert.Equal(1, coin.haveAmount);
            // After buying, the test waits for the price to move so buy and sell happen at
            // different values.
            Assert.True(Host.RunUntil(() => coin.value != bought, 5));
            float sold = coin.value;
            Click(Row(World.miningPanel.content, coin.name), "Sell");
            Assert.Equal(0, coin.haveAmount);
            // Money ends at 100 − buy price + sell price, to 3 decimals.
            Assert.Equal(100 - bought + sold, Money, 3);
        }

        [Fact]
        public void CoinsNeedTheMoneyToBuyAndTheCoinsToSell()
        {
            NewGame();
            var coin = CoinManager.instance.coins[3];
            // Half the coin's value: buying is refused, and selling with none held sends "Not
            // Enough".
            Money = coin.value / 2;
            OpenApp("Crypto");
            Click(Row(World.miningPanel.content, coin.name), "Buy");
            Assert.True(Sent("Not Enough Money"));
            Click(Row(World.miningPanel.content, coin.name), "Sell");
            Assert.True(Sent("Not Enough"));
            Assert.Equal(0, coin.haveAmount);
            Assert.Equal(coin.value / 2, Money);
        }

        // ---- T4 cases ----

        [Fact]
        public void ACaseTakesItsTierFeeAndItsPrizeSells()
        {
            NewGame();
            Money = 500;
            OpenApp("Minigames");
            Player.Click("Cases");
            Host.Frame();
            var cases = World.casePanel;
            // Tier 2 costs 100: 500 becomes 400 when Open is clicked.
            Click(cases, "Tier 2");
            Click(cases, "Open");
            Assert.Equal(400, Money);
            Assert.True(Host.RunUntil(() => cases.winPanel.activeSelf, 10));
            // The prize is the case whose name the panel shows once the win panel is up.
            var prize = cases.cases.Single(c => c.name == cases.nameText.text);
            Click(cases.winPanel.transform, "Sell");
            // Selling adds the prize's sellPrice and closes the win panel.
            Assert.Equal(400 + prize.sellPrice, Money);
            Assert.False(cases.winPanel.activeSelf);
        }

        [Fact]
        public void ACaseWithoutTheFeeDoesNotOpen()
        {
            NewGame();
            Money = 120;
            OpenApp("Minigames");
            Player.Click("Cases");
            Host.Frame();
            // At 120 money, Tier 3 is refused with a notice and its scroll never starts.
            Click(World.casePanel, "Tier 3");
            Click(World.casePanel, "Open");
            Assert.True(Sent("Not Enough Money"));
            Assert.Equal(120, Money);
            Assert.False(World.casePanel.GetComponentInChildren<CaseScroll>()._isScrolling);
        }

        // ---- T5 blackjack ----

        /// <summary>
        /// At night by the table in the club: E sits the player down.
        /// </summary>
        static PokerUIPanel SitAtTheTable()
        {
            // 21:00 counts as night, when the table can be used; one frame lets the sky update.
            EnviroSkyMgr.instance.SetTimeOfDay(21);
            Host.Frame();
            var table = World.blackjack.transform;
            Player.Stand(table.position - table.forward * 2);
            Player.Use(World.blackjack);
            return UIManager.instance.pokerPanel;
        }

        /// <summary>
        /// Bets, hits below 17 and stays otherwise, until the round is told; answers how.
        /// </summary>
        static string PlayRound(PokerUIPanel panel, int bet)
        {
            // Notices are cleared so only this round's outcome is found.
            Notifications.sent.Clear();
            panel.betSlider.value = bet;
            Click(panel.betPanel.transform, "Bet");
            string result = null;
            Assert.True(Host.RunUntil(() =>
            {
                // Outcomes are checked in this order, and the first one sent is taken.
                result = new[] { "You Win", "House Won", "Draw" }.FirstOrDefault(Sent);
                // A move is made only when the panel accepts input and the play panel is shown:
                // Hit below 17, Stay otherwise.
                if (result == null && panel.GetComponent<CanvasGroup>().interactable && panel.playPanel.activeSelf)
                {
                    int player = int.Parse(panel.playerCurrentText.text);
                    Click(panel.playPanel.transform, player < 17 ? "Hit" : "Stay");
                }
                return result != null;
            }, 60));
            // Without an assert, waits up to 5 s for the panel to accept input again before the
            // next bet.
            Host.RunUntil(() => panel.GetComponent<CanvasGroup>().interactable, 5);
            Host.Frame();
            return result;
        }

        [Fact]
        public void BlackjackAtNightPaysAWinTwiceAndRefundsADrawUpToItsLimit()
        {
            NewGame();
            Money = 5000;
            var seen = new System.Collections.Generic.List<string>();
            // Two nights at least, and on until a win and a draw have come up; each night ends at
            // the table's limit (five games once one is won).
            for (int night = 0; night < 4 && (night < 2 || !(seen.Contains("You Win") && seen.Contains("Draw"))); night++)
            {
                // Index of this night's first result in seen.
                int start = seen.Count;
                var panel = SitAtTheTable();
                Assert.True(panel.gameObject.activeSelf);
                // The panel stays open until the night's limit, closing after the last round.
                while (panel.gameObject.activeSelf)
                {
                    float before = Money;
                    string result = PlayRound(panel, 100);
                    seen.Add(result);
                    // A win pays +100, a draw returns the bet (0), a loss costs 100.
                    Assert.Equal(before + (result == "You Win" ? 100 : result == "Draw" ? 0 : -100), Money);
                }
                Assert.Contains("You Win", seen.Skip(start));
                // Each night includes a win and at least five rounds.
                Assert.True(seen.Count - start >= 5);
                Player.Use(World.blackjack);
                // Using the table again that night is refused with a notice.
                Assert.True(Sent("They don't want to play no more tonight"));
                // Moving to 07:00 for a second ends the night so the next pass can sit again.
                EnviroSkyMgr.instance.SetTimeOfDay(7);
                Host.Run(1);
            }
            Assert.Contains("Draw", seen);

            // A deck of nines: 18 against 18, and staying on the tie is a draw.
            var table = SitAtTheTable();
            // Only nines remain: both hands make 18, and staying on it must be a draw with money
            // unchanged.
            World.blackjack.pokerCards = World.blackjack.pokerCards.Where(c => c.name == "9").ToArray();
            float money = Money;
            Assert.Equal("Draw", PlayRound(table, 100));
            Assert.Equal(money, Money);
        }

        [Fact]
        public void BlackjackRefusesByDayAndAWrongBet()
        {
            NewGame();
            Money = 50;
            var table = World.blackjack.transform;
            Player.Stand(table.position - table.forward * 2);
            Player.Use(World.blackjack);
            // By day the table only sends a notice and no panel opens.
            Assert.True(Sent("It's daytime"));
            Assert.False(UIManager.instance.pokerPanel.gameObject.activeSelf);

            // The bet the slider allowed is more than is left by the time it is placed.
            var panel = SitAtTheTable();
            // The slider is set to 50 and money then cut to 40, so the bet is refused and money
            // and bet panel stay.
            panel.betSlider.value = 50;
            Money = 40;
            Click(panel.betPanel.transform, "Bet");
            Assert.True(Sent("Wrong Bet"));
            Assert.Equal(40, Money);
            Assert.True(panel.betPanel.activeSelf);
        }

        // ---- T6 shops and services ----

        static void PassADay()
        {
            int day = EnviroSkyMgr.instance.GetCurrentDay();
            // 23.99 with a wait of up to 5 s for the day number to rise past the one read.
            EnviroSkyMgr.instance.SetTimeOfDay(23.99f);
            Assert.True(Host.RunUntil(() => EnviroSkyMgr.instance.GetCurrentDay() > day, 5));
        }

        /// <summary>Puts a new item down before the player and picks it up with E.</summary>
        static Pickable PickUp(GameObject prefab)
        {
            var t = World.player.transform;
            // Spawned a metre in front of the player; the frame lets it initialise before it is
            // used.
            var item = Object.Instantiate(prefab, t.position + t.forward, Quaternion.identity).GetComponent<Pickable>();
            Host.Frame();
            Player.Use(item);
            Assert.Equal(item, Pickable.current);
            return item;
        }

        /// <summary>Flips a setting in the pause menu's settings panel.</summary>
        static void Setting(string handler)
        {
            Player.Press(KeyCode.Escape);
            Player.Click("Settings");
            // The handler name is the settings button's name, clicked between Escape presses.
            Player.Click(handler);
            Player.Press(KeyCode.Escape);
        }

        [Fact]
        public void TheDailyCrateSellsItsGoodsAtADiscountAndIsRenewedEachDay()
        {
            NewGame();
            Money = 5000;
            var crate = Object.FindObjectOfType<Purchaseable>();
            var order = crate.order;
            // The crate's price must lie between 65% and 85% of order price × amount; 2 × 10 gives
            // 13 to 17.
            Assert.InRange(crate.price, order.price * crate.amount * 0.65f, order.price * crate.amount * 0.85f);
            float price = crate.price;
            int amount = crate.amount;
            Player.Use(crate);
            Host.Frame();
            Assert.Equal(5000 - price, Money, 2);
            // Buying takes the price, destroys the crate and spawns a box of that order.
            Assert.True(crate == null);
            var box = Object.FindObjectOfType<Box>();
            Assert.Same(order, box.order);
            // A building part comes as a box of 1; other goods come as the crate's amount.
            Assert.Equal(order.buildingPart ? 1 : amount, box.amount);

            PassADay();
            Host.Frame();
            // The next day a crate exists again.
            Assert.NotNull(Object.FindObjectOfType<Purchaseable>());
        }

        [Fact]
        public void TheDailyCrateNeedsItsPrice()
        {
            NewGame();
            var crate = Object.FindObjectOfType<Purchaseable>();
            Money = crate.price - 1;
            Player.Use(crate);
            Host.Frame();
            Assert.True(Sent("Not Enough Money"));
            // One short of the price: refused with a notice, the crate kept and no box spawned.
            Assert.True(crate != null);
            Assert.Null(Object.FindObjectOfType<Box>());
        }

        /// <summary>
        /// Counts pickables by pickableName across the scene.
        /// </summary>
        static int Count(string item) => Object.FindObjectsOfType<Pickable>().Count(p => p.pickableName == item);

        [Fact]
        public void ATraderSellsUpToItsDailyLimit()
        {
            NewGame();
            Money = 1000;
            for (int i = 0; i < 4; i++)
            {
                UseFromFront(World.florist);
                Host.Run(1);
            }
            // Four tries buy three flowers at 25 each, 1000 − 75 = 925, and the fourth gets the
            // limit text.
            Assert.Equal(3, Count("Flowers"));
            Assert.Equal(1000 - 3 * 25, Money);
            Assert.Equal("I can't sell any more today", UIManager.instance.interactText.text);

            PassADay();
            UseFromFront(World.florist);
            // After a new day the florist sells again: four flowers, 1000 − 100 = 900.
            Assert.Equal(4, Count("Flowers"));
            Assert.Equal(1000 - 4 * 25, Money);
        }

        [Fact]
        public void TheDealerSellsDrugsOnlyWithIllegalActivitiesOn()
        {
            NewGame();
            Money = 100;
            UseFromFront(World.dealer);
            Assert.Equal(1, Count("Drug"));
            // The dealer's drug costs 30, so 100 becomes 70.
            Assert.Equal(70, Money);

            // The settings toggle switches illegal activities off, and the dealer then sells
            // nothing.
            Setting(nameof(SlimUI.ModernMenu.UISettingsManager.OnIllegalActivities));
            UseFromFront(World.dealer);
            Assert.Equal(1, Count("Drug"));
            Assert.Equal(70, Money);

            Money = 10;
            UseFromFront(World.pharmacist);
            // With 10, the pharmacist refuses the pills with a notice.
            Assert.True(Sent("Not Enough Money"));
            Assert.Equal(0, Count("Pills"));
        }

        [Fact]
        public void TheRobotBuysWhatYouCarryForHalfItsPrice()
        {
            NewGame();
            Money = 0;
            var robot = World.robot;
            Player.Stand(robot.transform.position + new Vector3(0, 0, -4));
            Host.Run(2);
            Player.Face(robot);
            // Holding F at the robot with nothing carried pays nothing.
            Player.Hold(KeyCode.F, 1.5f);
            Assert.Equal(0, Money);

            var painting = PickUp(World.prefabs.items["Painting"]);
            Host.Run(1);
            // Carrying the painting, the robot's label shows 22.5$ over the F prompt.
            Assert.Equal("22.5$\n[F]", robot.priceText.text);
            Player.Face(robot);
            Player.Hold(KeyCode.F, 1.5f);
            // Selling pays 22.5 and destroys the painting.
            Assert.Equal(22.5f, Money);
            Assert.True(painting == null);
        }

        [Fact]
        public void TheBartendersServeCoffeeAndBeerForTheirPrice()
        {
            NewGame();
            Money = 10;
            UseFromFront(World.coffeeBartender);
            Assert.Equal(5, Money);
            // Coffee costs 5 and puts equipment slot 6 in hand.
            Assert.True(Host.RunUntil(() => PlayerEquipment.instance.current == 6, 4));

            UseFromFront(World.beerBartender);
            Assert.Equal(5, Money);
            Host.Run(4);
            // Beer with 5 left is refused, and slot 6 is still held four seconds later.
            Assert.Equal(6, PlayerEquipment.instance.current);
            Money = 20;
            UseFromFront(World.beerBartender);
            // With 20, beer costs 8, leaving 12, and slot 7 comes into hand.
            Assert.Equal(12, Money);
            Assert.True(Host.RunUntil(() => PlayerEquipment.instance.current == 7, 4));
        }

        [Fact]
        public void TheNightClubDoorLetsYouInAtNightForItsFee()
        {
            NewGame();
            Money = 100;
            var door = World.clubDoor.transform;
            Player.Stand(door.position - door.forward * 2);
            Player.Use(World.clubDoor);
            // By day the club door charges nothing and lets no one in.
            Assert.Equal(100, Money);

            EnviroSkyMgr.instance.SetTimeOfDay(21);
            Money = 40;
            Player.Use(World.clubDoor);
            // At night, 40 is below the fee, so nothing is charged.
            Assert.Equal(40, Money);

            Money = 100;
            Player.Use(World.clubDoor);
            Assert.Equal(50, Money);
            // With 100, the 50 fee is taken and the player is moved to the door's teleport point.
            Assert.Equal(World.clubDoor.teleportTo.position, World.player.transform.position);

            Player.Use(World.clubExit);
            Assert.Equal(50, Money);
            // The exit charges nothing and moves the player to its own point.
            Assert.Equal(World.clubExit.teleportTo.position, World.player.transform.position);
        }

        [Fact]
        public void TheBusTakesYouToTheOtherStopForTheFare()
        {
            NewGame();
            Money = 100;
            Player.Stand(World.busStopStation.position);
            Player.Use(World.stationBusStop);
            var panel = UIManager.instance.busStationPanelObject.GetComponent<BusStationUIPanel>();
            Assert.True(panel.gameObject.activeSelf);
            Click(Row(panel.content, "Home"));
            // The fare to Home is 10; the panel closes at once.
            Assert.Equal(90, Money);
            Assert.False(panel.gameObject.activeSelf);
            var home = World.busStopHome.position;
            // The ride takes up to 10 s to bring the player within 1.5 m of the home stop.
            Assert.True(Host.RunUntil(() => Vector3.Distance(World.player.transform.position, home) < 1.5f, 10));
        }

        [Fact]
        public void TheBusRefusesTheStopYouAreAtAndAnEmptyPurse()
        {
            NewGame();
            Money = 5;
            Player.Stand(World.busStopStation.position);
            Player.Use(World.stationBusStop);
            var panel = UIManager.instance.busStationPanelObject.GetComponent<BusStationUIPanel>();
            Click(Row(panel.content, "Station"));
            // Choosing the stop the player is at is refused with a notice.
            Assert.True(Sent("You're Already There"));
            Click(Row(panel.content, "Home"));
            Assert.True(Sent("Not Enough Money"));
            Assert.Equal(5, Money);
            Host.Run(8);
            // With 5, Home is refused; eight seconds later the player is still at the station
            // stop.
            Assert.True(Vector3.Distance(World.player.transform.position, World.busStopStation.position) < 1.5f);
        }

        // ---- T7 family ----

        [Fact]
        public void TheMotherAndTheGirlfriendDeclineDailyAndMailWhenLow()
        {
            NewGame();
            World.mother.mental = 22;
            World.girlfriend.love = 24;
            PassADay();
            // One day takes 2 from the mother's mental (22 → 20) and 3 from the girlfriend's love
            // (24 → 21).
            Assert.Equal(20, World.mother.mental);
            Assert.Equal(21, World.girlfriend.love);
            Assert.True(MailManager.Contains("Mother Mental"));
            // The mother's mail is sent at 20; the girlfriend's is not yet at 21.
            Assert.False(MailManager.Contains("Girlfriend Love"));
            PassADay();
            Assert.Equal(18, World.girlfriend.love);
            // A second day brings love to 18, and her mail arrives with a notice.
            Assert.True(MailManager.Contains("Girlfriend Love"));
            Assert.True(Sent("Received an email"));
        }

        [Fact]
        public void PillsCheerTheMotherAndAGiftWinsTheGirlfriend()
        {
            NewGame();
            World.mother.mental = 20;
            Player.Stand(World.mother.transform.position + World.mother.transform.forward * 2);
            var pills = PickUp(World.prefabs.items["Pills"]);
            UseFromFront(World.mother);
            Assert.Equal("MotherBad", LastLine);
            Choose("Here are your pills");
            // Giving pills at mental 20 raises it to 40, destroys the pills and ends the talk.
            Assert.Equal(40, World.mother.mental);
            Assert.True(pills == null);
            Assert.False(Talk.gameObject.activeSelf);

            Player.Stand(World.girlfriend.transform.position + World.girlfriend.transform.forward * 2);
            var flowers = PickUp(World.prefabs.items["Flowers"]);
            UseFromFront(World.girlfriend);
            Assert.Equal("GirlfriendNormal", LastLine);
            Choose("I brought you something");
            // Flowers given as a gift raise love to 70 and are destroyed.
            Assert.Equal(70, World.girlfriend.love);
            Assert.True(flowers == null);
        }

        [Fact]
        public void TheFamilyWantsTheThingInHandAndTalksOnceADay()
        {
            NewGame();
            UseFromFront(World.mother);
            Choose("Here are your pills");
            // Offering pills without any gives the no-pills line and a notice, and mental stays at
            // 50.
            Assert.Equal("MotherNoPills", LastLine);
            Assert.True(Sent("I dont have that"));
            Assert.Equal(50, World.mother.mental);
            Choose("Goodbye");
            Assert.False(Talk.gameObject.activeSelf);
            UseFromFront(World.mother);
            // A second talk with the mother that day does not open.
            Assert.False(Talk.gameObject.activeSelf);

            UseFromFront(World.girlfriend);
            Choose("I brought you something");
            // Offering a gift with empty hands gives the no-gift line, and love stays 50.
            Assert.Equal("GirlfriendNoGift", LastLine);
            Assert.Equal(50, World.girlfriend.love);
        }

        // ---- T8 mail ----

        [Fact]
        public void MailArrivesIsReadAndOnlyTheTickedOnesAreDeleted()
        {
            NewGame();
            int before = MailManager.emails.Count;
            World.mother.mental = 21;
            PassADay();
            // 21 drops to 19 over the day, sending the mother's mail; then 18.99 leads up to the
            // dealer's mail, which has 15 s to arrive.
            EnviroSkyMgr.instance.SetTimeOfDay(18.99f);
            Assert.True(Host.RunUntil(() => MailManager.Contains("Drug Dealer"), 15));
            Assert.True(Sent("Received an email"));
            // Exactly two mails are added.
            Assert.Equal(before + 2, MailManager.emails.Count);
            Assert.True(World.tabletPanel.unreadMailImage.enabled);

            OpenApp("Mail");
            var mail = World.emailPanel;
            var dealer = MailManager.emails.Single(m => m.from == "Drug Dealer");
            var row = Row(mail.content, "Drug Dealer");
            // An unread row shows its image; clicking it opens the reader and marks the mail read.
            Assert.True(row.image.enabled);
            Click(row);
            Assert.True(mail.readingPanelObject.activeSelf);
            Assert.Equal("Drug Dealer", mail.fromText.text);
            Assert.Equal(dealer.message, mail.messageText.text);
            Assert.True(dealer.isReaded);

            // Ticked, and ticked then unticked: only the first goes.
            Row(mail.content, "Mother Mental").toggle.isOn = true;
            // Mother Mental stays ticked while the dealer's row is ticked and then unticked, so
            // Delete Selected removes only Mother Mental.
            row.toggle.isOn = true;
            row.toggle.isOn = false;
            Click(mail, "Delete Selected");
            Assert.False(MailManager.Contains("Mother Mental"));
            Assert.Contains(dealer, MailManager.emails);
            Assert.Equal(before + 1, MailManager.emails.Count);
        }

        // ---- T9 events and Twitch ----

        [Fact]
        public void MarketEventsComeEveryFewDaysAndChangePricesForTheirDays()
        {
            NewGame();
            var events = EventManager.instance;
            int started = 0;
            // Up to 40 days are passed until a grocery price event is active.
            for (int i = 0; i < 40 && !(events.IsEventActive(EventManager.EventType.GroceryPriceDiscount) || events.IsEventActive(EventManager.EventType.GroceryPriceIncrease)); i++)
            {
                bool was = events.IsEventActive();
                PassADay();
                // Each event that starts must end 2 to 3 days after the day it started.
                if (!was && events.IsEventActive())
                {
                    started++;
                    Assert.InRange(events.currentEvent.eventEndDay - EnviroSkyMgr.instance.GetCurrentDay(), 2, 3);
                }
            }
            var ev = events.currentEvent;
            // The HUD names the current event, starting with EventType_ and its type.
            Assert.StartsWith("EventType_" + ev.eventType, UIManager.instance.currentEventName.text);

            OpenApp("Shop");
            var cola = Row(World.orderPanel.content, "Cola");
            float change = ev.eventType == EventManager.EventType.GroceryPriceDiscount ? -ev.floatData : ev.floatData;
            // Cola's shown price is 1.2 shifted by the event's percent; a 20% discount gives 1.2 ×
            // 0.8 = 0.96.
            Assert.Equal((1.2f * (1 + change / 100)).ToString("N2") + "$", cola.descriptionText.text);
            // The second text shows the percent, rounded to a whole number, after a % sign.
            Assert.Equal("%" + ev.floatData.ToString("F0"), cola.secondDescriptionText.text);
            CloseTablet();

            while (EnviroSkyMgr.instance.GetCurrentDay() < ev.eventEndDay)
            {
                // The event stays active on every day before its end day and is gone once that day
                // arrives.
                Assert.True(events.IsEventActive());
                PassADay();
            }
            Assert.False(events.IsEventActive());
            Assert.True(started > 0);
        }

        /// <summary>Runs frames until the condition holds, giving the chat's threads real time.</summary>
        static bool WaitFor(System.Func<bool> condition, float seconds = 10)
        {
            // Real time is measured, not Host time, because the chat work runs outside the frame
            // loop.
            var end = System.DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (System.DateTime.UtcNow > end) return false;
                Host.Frame();
                // A 5 ms sleep between frames gives those other threads time to run.
                System.Threading.Thread.Sleep(5);
            }
            return true;
        }

        /// <summary>
        /// Points the scene's chat client at the stand-in server, types the credentials into the
        /// settings and turns Twitch on there; waits until the client has joined the channel.
        /// </summary>
        static void ConnectTwitch(TwitchChat.ChatServer chat)
        {
            var irc = GameObject.Find("TwitchIRC").GetComponent<TwitchIRC>();
            // The scene's chat client is pointed at the local test server's address and port.
            irc.server = "127.0.0.1";
            irc.port = chat.Port;
            Player.Press(KeyCode.Escape);
            Player.Click("Settings");
            // The credentials are typed into the settings fields before Twitch integration is
            // switched on.
            Type(World.settings.oauthInputField, "oauth:secret");
            Type(World.settings.nickInputField, "StationBot");
            Type(World.settings.channelInputField, "MyChannel");
            Player.Click(nameof(SlimUI.ModernMenu.UISettingsManager.OnTwitchIntegration));
            Player.Press(KeyCode.Escape);
            // Waits until the client is connected and the server has seen the channel joined in
            // lower case.
            Assert.True(WaitFor(() => irc.connected && chat.WaitForJoin("mychannel", 0)));
            Host.Frame();
            // The server receives the credentials, with the nick and channel lower-cased.
            Assert.Contains("PASS oauth:secret", chat.Received);
            Assert.Contains("NICK stationbot", chat.Received);
            Assert.Contains("JOIN #mychannel", chat.Received);
        }

        [Fact]
        public void TwitchViewersNameCustomersPoliceAndThievesAndComment()
        {
            // using disposes the chat server when the test ends.
            using var chat = new TwitchChat.ChatServer(0);
            OpenStation();
            ConnectTwitch(chat);
            var listener = ExampleIRCListener.instance;
            chat.Send("alice", "!npc");
            chat.Send("bob", "!police");
            chat.Send("carol", "!thief");
            chat.Send("dave", "!review 5 great stop");
            // The review command registers one review with 5 stars.
            Assert.True(WaitFor(() => listener.registeredReviewNames.Count == 1));
            Assert.Equal(5, listener.registeredReviewNames[0].star);

            StationCustomer customer = null;
            // A spawned customer takes a viewer's name from the !npc command within 90 s.
            Assert.True(Host.RunUntil(() => (customer = StationCustomer.stationCustomers.FirstOrDefault(c => c.nameText.text == "alice")) != null, 90));
            chat.Send("alice", "!comment nice pumps");
            // A later !comment from that viewer sets the customer's comment text.
            Assert.True(WaitFor(() => customer.commentText.text == "nice pumps"));

            // A box left out brings a thief; the police are due.
            Object.Instantiate(World.prefabs.box, World.station.orderSpawnPointReference.position, Quaternion.identity);
            // A box left at the order spawn point; lastPoliceSpawnTime is set far in the past
            // through Build.Set.
            Build.Set(World.station, "lastPoliceSpawnTime", -2000f);
            Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<Thief>().Any(t => t.nameText.text == "carol")
                && Object.FindObjectsOfType<Police>().Any(t => t.nameText.text == "bob"), 20));
        }

        [Fact]
        public void TwitchViewersVoteForTheNextEvent()
        {
            using var chat = new TwitchChat.ChatServer(0);
            NewGame();
            ConnectTwitch(chat);
            var listener = ExampleIRCListener.instance;
            PassADay();
            // A new day opens voting with three options and a notice, and no event starts yet.
            Assert.True(listener.eventUIParent.activeSelf);
            Assert.True(Sent("Voting has started!"));
            Assert.False(EventManager.instance.IsEventActive());
            var options = listener.eventContent.GetComponentsInChildren<UIContent>();
            Assert.Equal(3, options.Length);

            chat.Send("ann", "2");
            chat.Send("ben", "2");
            chat.Send("cid", "1");
            Assert.True(WaitFor(() => (options = listener.eventContent.GetComponentsInChildren<UIContent>()).Length == 3
                && options[0].slider.value == 1 && options[1].slider.value == 2));
            string winner = options[1].nameText.text;
            Host.Run(91);
            Assert.False(listener.eventUIParent.activeSelf);
            // After 91 s voting closes, and option 2's event becomes the current event.
            Assert.Equal("EventTypeBasic_" + EventManager.instance.currentEvent.eventType, winner);
        }
    }
}
