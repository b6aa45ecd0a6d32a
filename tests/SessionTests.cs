/*
 * Covers a whole session: a new game, a save that returns after the menu, the pause menu and HUD,
 * the tablet, the day and night cycle, sleeping, and tutorial gating. Every test drives the game
 * through the GameTest helpers: Game starts or continues a run, Player presses keys and clicks,
 * Host advances frames and time, and World reaches objects in the scene. NewGameWithTutorial and
 * SaveAndQuitToMenu bundle UI sequences in which each click targets the panel the previous step
 * left open, so their order matters. Values written straight into singletons before a save are
 * read back after Continue, one for each saved system.
 */
using System.Collections.Generic;
using System.Linq;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Difficulty = DifficultyManager.Difficulty;

namespace Tests
{
    /// <summary>
    /// Inherits Game, Player, Host, World and OpenStation from GameTest, and every fact here relies
    /// on them.
    /// </summary>
    public class SessionTests : GameTest
    {
        /// <summary>A new game with the tutorial on; its first detailed panel is closed with OK.</summary>
        static void NewGameWithTutorial(Difficulty difficulty = Difficulty.Medium)
        {
            // NewGame reports whether the run started, so a failed start stops the test here
            // rather than at a later click.
            Assert.True(Game.NewGame("Run", difficulty));
            // Dismisses the tutorial's first panel, so callers always begin with it closed.
            Player.Click("OK");
        }

        /// <summary>
        /// Esc, "Save", "Main Menu" and the loading screen's key: the menu is open.
        /// </summary>
        static void SaveAndQuitToMenu()
        {
            // The pause menu's Save is clicked before Main Menu, so the run is written before the
            // scene changes; Continue later depends on that save.
            Player.Press(KeyCode.Escape);
            Player.Click("Save");
            Player.Click("Main Menu");
            var load = LoadManager.instance;
            // The loading screen fills its bar before it waits for a key; the bar has up to 10 s
            // to reach 1, and then the prompt key lets the menu load.
            Assert.True(Host.RunUntil(() => load.loadingBar.value >= 1, 10));
            Host.Press(load.userPromptKey);
            // The scene's name shows that the switch to the menu has finished; it has 5 s.
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 5));
            // One more frame after the menu becomes active, so it has updated once before callers
            // use it.
            Host.Frame();
        }

        [Fact]
        public void SaveInOneRunComesBackInTheNext()
        {
            // Hard is chosen so the difficulty check at the end can tell a restored value from the
            // helper's Medium default.
            NewGameWithTutorial(Difficulty.Hard);
            var tutorial = TutorialManager.instance;
            while (tutorial.current != TutorialType.EquipHammer) tutorial.Complete(tutorial.current);
            // The loop above skips steps until EquipHammer is current; OK closes its panel so the
            // hammer can be used.
            Player.Click("OK");
            Player.Use(World.hammer);
            Host.Run(0.5f);
            Player.Press(KeyCode.G);
            Host.Run(1);
            // The hammer is equipped, dropped with G and given a second to land; only its x and z
            // are compared after loading.
            Vector3 hammerAt = World.hammer.transform.position;
            Player.Stand(new Vector3(6, 0, -12));
            // Money is written through MoneyUI.targetCount, the same field that is checked after
            // continuing.
            MoneyUI.instance.targetCount = 1234;
            var station = World.station;
            station.ownedByPlayer = true;
            station.purchaseable = false;
            station.fuel = 321;
            station.moneyInCash = 55;
            // Hires a worker by cloning the first hireable worker's object at the customer spawn
            // point; Initialize's 80 and 2 come back as dailyPayment and level.
            Object.Instantiate(station.hireableWorkers[0].worker.gameObject, station.customerSpawnPointReference.position, Quaternion.identity)
                .GetComponent<Worker>().Initialize(station, 80, 2, "Ann", new Dictionary<Worker.CanDoType, bool>());
            // After loading, the dispenser is found again by this exact position, so the position
            // must come back unchanged.
            var part = BuildingManager.Instance.PlaceBuildingPart(World.prefabs.parts["Toilet Paper Dispenser"], new Vector3(16, 0, 9.5f), Quaternion.identity, Vector3.one, false);
            part.GetComponent<ToiletPaperDispenser>().remaining = 37;
            World.market.currentUpgrade = 2;
            // OnUpgraded follows the field write so the market acts on level 2 before the save.
            World.market.OnUpgraded(false);
            UpgradeManager.instance.upgrades.First(u => u.name == "Trader Ability").level = 2;
            var box = Object.Instantiate(GameManager.instance.cardboardBoxObject, new Vector3(-4, 0, 7), Quaternion.identity);
            // A box of 3 Cola, matched after loading by its order name and amount.
            box.AddComponent<Box>().Initialize(OrderManager.instance.GetOrder("Cola"), 3);
            BankManager.instance.activeLoans.Add(new BankManager.LoanSaveData { index = 0, remainingLoan = 1100, dailyPayment = 75 });
            // A 12.5 water bill; exactly one bill must exist after loading.
            BillsManager.instance.OnBill(BillsManager.BillType.Water, 12.5f);
            ReputationManager.instance.OnGainExp(120);
            // The amount read back, not 120, is compared later, so the check holds whatever
            // OnGainExp does with the gain.
            int exp = ReputationManager.instance.exp;
            MailManager.OnGetEmail(new MailManager.Email { from = "Bank", message = "Loan approved" });
            PriceManager.instance.GetPrice(PriceManager.PriceType.Fuel).multiplier = 1.3f;
            World.junk[0].gameObject.SetActive(false);

            SaveAndQuitToMenu();
            // Exceptions recorded by Host are counted before Continue; loading the save must add
            // none.
            int exceptions = Host.exceptions.Count;
            Assert.True(Game.Continue());
            Assert.Equal(exceptions, Host.exceptions.Count);

            // World is read again because the earlier station reference belonged to the scene that
            // was unloaded.
            station = World.station;
            Assert.Equal(1234, MoneyUI.instance.targetCount);
            Assert.Equal(new Vector3(6, 0, -12), World.player.transform.position);
            Assert.Equal((hammerAt.x, hammerAt.z), (World.hammer.transform.position.x, World.hammer.transform.position.z));
            Assert.True(station.ownedByPlayer);
            Assert.Equal((321f, 55f), (station.fuel, station.moneyInCash));
            Assert.Equal(("Ann", 2, 80f), station.workers.Select(w => (w.overrideName, w.level, w.dailyPayment)).Single());
            Assert.Equal(37, Object.FindObjectsOfType<ToiletPaperDispenser>().Single(d => d.transform.position == new Vector3(16, 0, 9.5f)).remaining);
            Assert.Equal(2, World.market.currentUpgrade);
            Assert.Equal(2, UpgradeManager.instance.GetUpgradeLevel("Trader Ability"));
            Assert.Equal(3, Box.boxes.Single(b => b && b.order.name == "Cola").amount);
            Assert.Equal(1100, BankManager.instance.activeLoans.Single().remainingLoan);
            Assert.Equal(12.5f, BillsManager.bills.Single().payout);
            Assert.Equal(exp, ReputationManager.instance.exp);
            Assert.Contains(MailManager.emails, m => m.from == "Bank");
            Assert.Equal(1.3f, PriceManager.instance.GetPrice(PriceManager.PriceType.Fuel).multiplier);
            Assert.False(World.junk[0].gameObject.activeSelf);
            Assert.Equal(Difficulty.Hard, DifficultyManager.instance.difficulty);
            Assert.True(TutorialManager.instance.GetTutorial(TutorialType.EquipHammer).completed);
            // EquipHammer done and RepairMarket current show that the tutorial's position in its
            // sequence was restored.
            Assert.Equal(TutorialType.RepairMarket, TutorialManager.instance.current);
        }

        [Fact]
        public void EscPausesTheGameAndTheHudShowsMoneyClockAndStation()
        {
            // OpenStation gives a started station without the tutorial flow, unlike
            // NewGameWithTutorial.
            OpenStation();
            var ui = World.ui;
            Player.Press(KeyCode.Escape);
            float hour = EnviroSkyMgr.instance.GetTimeOfDay();
            Host.Run(2);
            Assert.True(ui.menuObject.activeSelf);
            // While paused, two seconds of Host time must leave timeScale at 0 and the sky clock
            // on the hour it had.
            Assert.Equal((0f, hour), (Time.timeScale, EnviroSkyMgr.instance.GetTimeOfDay()));
            Player.Press(KeyCode.Escape);
            Assert.False(ui.menuObject.activeSelf);
            // With the tablet open, Escape closes the tablet instead of opening the menu, so both
            // end inactive.
            Player.Press(KeyCode.Tab);
            Player.Press(KeyCode.Escape);
            Assert.Equal((false, false), (World.tablet.gameObject.activeSelf, ui.menuObject.activeSelf));

            // Trader Ability is set to level 2 before the till is collected, with money at 0, 100
            // in the till and 20 fuel.
            UpgradeManager.instance.upgrades.First(u => u.name == "Trader Ability").level = 2;
            MoneyUI.instance.targetCount = 0;
            World.station.moneyInCash = 100;
            World.station.fuel = 20;
            Player.Face(World.till);
            Player.Hold(KeyCode.F, 1.2f);
            // Holding F on the till for 1.2 s gives a target of 106, while the popup text shows
            // only the 100 cash taken.
            Assert.Equal(106, MoneyUI.instance.targetCount);
            Assert.Contains(World.moneyUI.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.text == "+100.00$");
            // The counter text lags behind targetCount, so it is polled for up to 10 s until it
            // reads 106.
            Assert.True(Host.RunUntil(() => World.moneyUI.counter.text == "106", 10));
            // The clock is still in the 08 hour at which a new station begins.
            Assert.StartsWith("08:", World.dayTimeUI.timeText.text);
            // With 20 fuel the station panel shows the LOW warning.
            Assert.Equal((true, "LOW"), (World.stationInfo.fuelInfoObject.activeSelf, World.stationInfo.fuelInfoText.text));
        }

        [Fact]
        public void TabOpensTheTabletAndItsAppsWithUnreadDots()
        {
            OpenStation();
            // A rating lights the tablet's unread-rating dot; the mail dot is checked alongside
            // it.
            ReputationManager.instance.OnRating(new Rating { ratingAmount = 4, message = "Nice", from = "Ann" });
            var tablet = World.tabletPanel;
            Player.Press(KeyCode.Tab);
            Assert.True(World.tablet.gameObject.activeSelf);
            Assert.Equal((true, true), (tablet.unreadMailImage.enabled, tablet.unreadRatingImage.enabled));

            Player.Click("Mail");
            Assert.True(World.emailPanel.gameObject.activeSelf);
            // Opening every mail row reads each message, and only then does the mail dot go out
            // while the rating dot stays on.
            foreach (var row in World.emailPanel.content.GetComponentsInChildren<UnityEngine.UI.Button>()) Player.Click(row);
            Player.Press(KeyCode.Tab);
            // Tab from inside the mail app returns to the tablet's home screen rather than closing
            // the tablet.
            Assert.Equal((true, false), (World.tablet.gameObject.activeSelf, World.emailPanel.gameObject.activeSelf));
            Assert.Equal((false, true), (tablet.unreadMailImage.enabled, tablet.unreadRatingImage.enabled));
            Player.Press(KeyCode.Tab);
            Assert.False(World.tablet.gameObject.activeSelf);
        }

        [Fact]
        public void NightLightsTheStationAndEachNewDayRunsTheDailyHandlers()
        {
            OpenStation();
            MoneyUI.instance.targetCount = 1000;
            // A loan of 150 paid at 75 a day, kept as a reference so its remainingLoan can be
            // checked after the day passes.
            var loan = new BankManager.LoanSaveData { index = 0, remainingLoan = 150, dailyPayment = 75 };
            BankManager.instance.activeLoans.Add(loan);
            // The first hireable worker is made unavailable, to check that the new day resets it.
            World.station.hireableWorkers[0].available = false;
            var sky = EnviroSkyMgr.instance;
            // A one-minute day cycle lets night and the next day arrive within the short waits
            // below.
            sky.Time.cycleLengthInMinutes = 1;
            // 18.9 is just before night begins.
            sky.SetTimeOfDay(18.9f);

            Assert.True(Host.RunUntil(() => sky.IsNight(), 3));
            // One frame after night starts, the canopy lights have been switched on.
            Host.Frame();
            Assert.True(World.canopyLights.activeSelf);
            Assert.True(Host.RunUntil(() => sky.GetCurrentDay() == 2, 15));
            // The daily loan payment is taken from both sides: 1000 − 75 = 925 money and 150 − 75
            // = 75 still owed.
            Assert.Equal((925f, 75f), (MoneyUI.instance.targetCount, loan.remainingLoan));
            Assert.True(World.station.hireableWorkers[0].available);
        }

        [Fact]
        public void SleepingRunsTheClockToNineNextMorningAndSaves()
        {
            OpenStation();
            // The bed is first usable two minutes into the game.
            Host.frameTime = Time.fixedDeltaTime = 0.5f;
            // Frame time and fixedDeltaTime are raised to 0.5 s so the bed's two-minute lock
            // passes in few frames; finally restores 1/30 and 0.02 even if the wait throws.
            try
            {
                // 121 s is just past the two-minute mark from which the bed can be used.
                Host.RunUntil(() => Time.time > 121, 130);
            }
            finally
            {
                Host.frameTime = 1f / 30;
                Time.fixedDeltaTime = 0.02f;
            }
            var sky = EnviroSkyMgr.instance;
            sky.SetTimeOfDay(21);
            // The customers present before sleeping are captured, to check that sleep removes
            // them.
            var customers = Object.FindObjectsOfType<StationCustomer>();
            Player.Use(World.bed);
            // Sleeping from 21:00 must reach 09:00 on day 2 within 30 s.
            Assert.True(Host.RunUntil(() => sky.GetCurrentDay() == 2 && sky.Time.Hours == 9, 30));
            string file = System.IO.Path.Combine(dataPath, "Saves", "Test.es3");
            // The save file under dataPath's Saves folder has 15 s to appear.
            Assert.True(Host.RunUntil(() => System.IO.File.Exists(file), 15));
            // Unity's == treats destroyed objects as null, so each captured customer must be
            // destroyed.
            Assert.All(customers, c => Assert.True(c == null));
            // ES3.Load returns the given default when the key is missing, in which case the day
            // and hour check fails.
            var saved = ES3.Load("Date", "Saves/Test.es3", default(System.DateTime));
            Assert.Equal((2, 9), (saved.Day, saved.Hour));
        }

        [Fact]
        public void TheBedRefusesSleepInItsFirstTwoMinutes()
        {
            OpenStation();
            Player.Use(World.bed);
            // Using the bed at once only shows the refusal text.
            Assert.Equal("You cant sleep right now", World.ui.interactText.text);
            Host.Run(3);
            // Three seconds later the clock is still on day 1 at hour 8, so no sleep began.
            Assert.Equal((1, 8), (EnviroSkyMgr.instance.GetCurrentDay(), EnviroSkyMgr.instance.Time.Hours));
        }

        [Fact]
        public void TutorialStepsStartInOrderAndCompleteOnTheirActions()
        {
            NewGameWithTutorial();
            var tutorial = TutorialManager.instance;
            // The first step is OpenEmails, and the HUD shows its name.
            Assert.Equal((TutorialType.OpenEmails, "Open your emails"), (tutorial.current, World.ui.tutorialNameText.text));
            // MailManager.Contains finds mail by sender, so the mail from Mother already exists.
            Assert.True(MailManager.Contains("Mother"));
            Player.Press(KeyCode.Tab);
            Player.Click("Mail");
            // Opening the Mail app is the action that completes OpenEmails and advances the
            // tutorial to ExitBuilding.
            Assert.True(tutorial.GetTutorial(TutorialType.OpenEmails).completed);
            Assert.Equal((TutorialType.ExitBuilding, "Go outside"), (tutorial.current, World.ui.tutorialNameText.text));
            Player.Press(KeyCode.Escape);

            // The first day's steps done, the next day starts the later ones (the shop's arrow shows).
            while (tutorial.tutorials.Any(t => t.requiredDay == 0 && !t.completed)) tutorial.Complete(tutorial.current);
            // The loop above completes every day-0 step by completing whatever step is current.
            var sky = EnviroSkyMgr.instance;
            sky.Time.cycleLengthInMinutes = 1;
            // With a one-minute cycle, 23.9 reaches midnight within the 5 s wait.
            sky.SetTimeOfDay(23.9f);
            Assert.True(Host.RunUntil(() => sky.GetCurrentDay() == 2, 5));
            // On day 2 the later steps start, beginning with OrderShelf.
            Assert.Equal(TutorialType.OrderShelf, tutorial.current);
            tutorial.Complete(TutorialType.HirePumper);
            // Completing a step that is not the current one leaves it undone.
            Assert.False(tutorial.GetTutorial(TutorialType.HirePumper).completed);
            // OK closes the new step's panel so Tab reaches the tablet.
            Player.Click("OK");
            Player.Press(KeyCode.Tab);
            Assert.True(Game.Button("Shop").transform.Find("Tutorial Arrow").gameObject.activeSelf);
        }

        [Fact]
        public void TutorialRefusesLaterActionsWithOneNoticeEveryFiveSecondsUntilTurnedOff()
        {
            NewGameWithTutorial();
            // The count before acting, so only the notices sent by these uses are compared.
            int sent = Group3d.Notifications.Notifications.sent.Count;
            Player.Use(World.homeDoor);
            Player.Use(World.homeDoor);
            Player.Use(World.hammer);
            Assert.Equal(new[] { "You need to complete tutorial first", "Complete Tutorial First" },
                Group3d.Notifications.Notifications.sent.Skip(sent).Select(n => n.text));
            Assert.False(World.homeDoor.doorOpen);
            Assert.True(World.hammer.gameObject.activeSelf);

            // Tooltips off in the pause menu's settings: every step counts as done.
            Player.Press(KeyCode.Escape);
            // Toggling ToolTips under Settings in the pause menu turns the tutorial off, after
            // which the door opens on the next use.
            Player.Click("Settings");
            Player.Click("ToolTips");
            Player.Press(KeyCode.Escape);
            Player.Use(World.homeDoor);
            Assert.True(World.homeDoor.doorOpen);
        }
    }
}
