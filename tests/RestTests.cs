/*
 * Covers the rest of the game: the cat, chairs, the ladder, doors, the PC, televisions, signs,
 * music, photos, difficulty, Steam stats and achievements, the emergency resets, the portal,
 * machines, drinks, lamps, the cart and gems. Each test opens the station or starts a new game
 * through shared helpers, then acts as the player does: standing, facing, pressing or holding
 * keys, and clicking buttons by name. Outcomes are read from game objects, from the notifications
 * sent, and from the Steam user stats and achievements. The constructor empties those static
 * stores before each test, because they outlive a single test.
 */
using System.Linq;
using System.Reflection;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;
using Example;
using Group3d.Notifications;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The rest (X1–X18): cat, chair, ladder, doors, PC, TV, signs, music, photos, emergency resets...</summary>
    public class RestTests : GameTest
    {
        // The toasts and the Steam user's stats and achievements live for the whole run: each test
        // starts with none.
        public RestTests()
        {
            Notifications.sent.Clear();
            foreach (var name in new[] { "stats", "achievements" })
            {
                // Reads the private static fields "stats" and "achievements" of SteamUserStats
                // through reflection and calls each one's Clear method; the names must match those
                // fields.
                var list = typeof(SteamUserStats).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                list.GetType().GetMethod("Clear").Invoke(list, null);
            }
        }

        /// <summary>
        /// True only when the lookup succeeds and the achievement is set.
        /// </summary>
        static bool Achieved(string name) => SteamUserStats.GetAchievement(name, out bool done) && done;

        /// <summary>
        /// A stat that cannot be read counts as 0.
        /// </summary>
        static int Stat(string name) => SteamUserStats.GetStat(name, out int value) ? value : 0;

        /// <summary>The station open, with thieves off in the settings (loose boxes stay put).</summary>
        void Open()
        {
            // Thieves are turned off before the station opens, so loose boxes left in a test are
            // not carried away.
            PlayerPrefs.SetInt("Thief", 0);
            OpenStation();
        }

        /// <summary>Puts a new item down at the spot and picks it up with E.</summary>
        static GameObject Carry(GameObject prefab, Vector3 at)
        {
            var item = Object.Instantiate(prefab, at, Quaternion.identity);
            // One frame so the new item is in the scene before E picks it up.
            Host.Frame();
            Player.Use(item.transform);
            return item;
        }

        static GameObject Item(string name) => World.prefabs.items[name];

        /// <summary>
        /// Places the part through the building manager at the given spot, turned by yaw about the
        /// vertical axis, at unit scale, and returns the requested component from it.
        /// </summary>
        static T Place<T>(string part, Vector3 at, float yaw = 0) where T : Component =>
            BuildingManager.Instance.PlaceBuildingPart(World.prefabs.parts[part], at, Quaternion.Euler(0, yaw, 0), Vector3.one, false).GetComponent<T>();

        // ---- X1 cat ----

        [Fact]
        public void TheCatGetsHungryEatsTheCatFoodHeldOutToItAndIsPetted()
        {
            Open();
            var cat = World.cat;
            float hunger = cat.hunger;
            Host.Run(20);
            // Hunger falls by 0.025 a second: after 20 s it is 0.5 lower, checked to two decimals.
            Assert.Equal(hunger - 20 * 0.025f, cat.hunger, 2);

            cat.hunger = 50;
            var food = Carry(Item("Cat Food"), new Vector3(-4, 0, 23));
            Assert.Same(food.GetComponent<Pickable>(), Pickable.current);
            Player.Face(cat);
            Player.Hold(KeyCode.E, 1.3f);
            // Holding E for 1.3 s feeds the cat up to 100, and the food is destroyed, so Unity's
            // bool check on it is false.
            Assert.Equal(100, cat.hunger, 1);
            Assert.False(food);

            // A full cat is petted by the same hold, and that gives the Cat achievement.
            Player.Hold(KeyCode.E, 1.3f);
            Assert.True(Achieved("Cat"));

            // Full, it is petted and leaves its food in hand.
            var more = Carry(Item("Cat Food"), new Vector3(-4, 0, 23));
            Player.Face(cat);
            Player.Hold(KeyCode.E, 1.3f);
            Assert.True(more);
        }

        [Fact]
        public void AHungryCatIsNotPettedAndRefusesWhatItDoesNotWant()
        {
            Open();
            var cat = World.cat;
            cat.hunger = 50;
            Player.Face(cat);
            Player.Hold(KeyCode.E, 1.3f);
            // With hunger at 50 and nothing in hand, holding E does not pet the cat; the prompt
            // shows "Wants" instead.
            Assert.Equal("Wants", World.ui.interactText.text);

            var chips = Carry(Item("Chips"), new Vector3(-4, 0, 23));
            Player.Face(cat);
            Player.Hold(KeyCode.E, 1.3f);
            // The cat refuses the chips: they stay in hand and its hunger stays at 50.
            Assert.True(chips);
            Assert.Equal(50, cat.hunger, 0);
            Assert.False(Achieved("Cat"));
        }

        // ---- X2 chair ----

        [Fact]
        public void FSitsOnAChairWithTheToolPutAwayAndEStandsUp()
        {
            Open();
            Player.Use(World.hammer);
            // The hammer picked up is equipment 0; while seated the test expects -1, meaning
            // nothing in hand.
            Assert.Equal(0, PlayerEquipment.instance.current);
            var chair = Object.Instantiate(Item("Armchair"), new Vector3(4, 0, 2), Quaternion.identity).GetComponent<Chair>();
            Host.Run(1);

            Player.Use(chair, KeyCode.F);
            Assert.Same(chair, Chair.isUsing);
            Assert.Equal(-1, PlayerEquipment.instance.current);
            // While seated, a different camera is the main one, placed at the chair's sit
            // position, and the player's controller is off.
            Assert.True(Camera.main != World.camera);
            Assert.Equal(chair.sitPosition.position, Camera.main.transform.position);
            Assert.False(World.player.GetComponent<CharacterController>().enabled);

            Host.Run(1.1f);
            Player.Press(KeyCode.E);
            Assert.Null(Chair.isUsing);
            Assert.True(World.player.GetComponent<CharacterController>().enabled);
            Assert.Same(World.camera, Camera.main);
        }

        // ---- X3 ladder ----

        [Fact]
        public void EClimbsTheLadderOntoTheMarketRoof()
        {
            Open();
            // Stands beside the ladder; the clamped camera stays on while the climb lasts, which
            // is given up to 8 s.
            Player.Stand(new Vector3(10, 0, 12));
            Player.Use(World.ladder);
            Assert.True(ClampedCamera.instance.enabled);
            Assert.True(Host.RunUntil(() => !ClampedCamera.instance.enabled, 8));

            // The roof's top is 3.7 m up; the player is set a metre above it.
            var at = World.player.transform.position;
            Assert.Equal(World.ladder.raycastPoint.position.x, at.x, 1);
            // 3.7 m roof plus the one metre above it gives 4.7.
            Assert.Equal(4.7f, at.y, 1);
            Assert.True(World.player.GetComponent<CharacterController>().enabled);
        }

        [Fact]
        public void TheLadderIsNotClimbedWithAToolInHand()
        {
            Open();
            // A bat carried in hand counts as a tool, so the climb never starts and the player
            // stays at ground level.
            Carry(Item("Bat"), new Vector3(11, 0, 12));
            Player.Use(World.ladder);
            Host.Run(1);
            Assert.False(ClampedCamera.instance.enabled);
            Assert.Equal(0, World.player.transform.position.y, 1);
        }

        // ---- X4 doors ----

        [Fact]
        public void EOpensAndShutsADoor()
        {
            Open();
            var door = World.homeDoor;
            Player.Use(door);
            Host.Run(2.5f);
            Assert.True(door.doorOpen);
            // An open door sits at 255 degrees about its local y axis.
            Assert.Equal(255, door.transform.localEulerAngles.y, 0);
            Assert.True(door.GetComponent<Collider>().enabled);

            // The open leaf lies along the wall inside: it is shut from within.
            Player.Stand(door.transform.position + new Vector3(1.5f, 0, 2));
            Player.Use(door);
            Host.Run(2.5f);
            Assert.False(door.doorOpen);
            // DeltaAngle reads 0 and 360 as the same angle, so a shut door passes whichever one
            // the Euler angles report.
            Assert.Equal(0, Mathf.DeltaAngle(0, door.transform.localEulerAngles.y), 0);

            // A character opens it again while it is still swinging shut: it opens as far as ever.
            Player.Use(door);
            Host.Run(2.5f);
            // The first call starts the door shutting; the second, half a second later, reopens it
            // while it is still moving, and it must end fully open at 255 again.
            door.NPCInteract();
            Host.Run(0.5f);
            door.NPCInteract();
            Host.Run(2.5f);
            Assert.Equal(255, door.transform.localEulerAngles.y, 0);
        }

        [Fact]
        public void DoorsOpenForACustomerPassingAndTheRestroomDoorShutsWhileTheToiletIsInUse()
        {
            Open();
            // Carrying something up to the market's doors opens them; they shut once the player,
            // still near when they were to shut, has gone.
            var doors = World.marketDoors;
            // Carrying the cola up to z = 6 brings the player near the market doors.
            Carry(Item("Cola"), new Vector3(0, 0, 6));
            Player.Stand(new Vector3(0, 0, 6));
            Assert.True(Host.RunUntil(() => doors.Any(d => d.doorOpen), 1));
            // At z = 3 the player is still near when the doors would shut, so they stay open; only
            // after the move to z = -15 must they shut within six seconds.
            Player.Stand(new Vector3(0, 0, 3));
            Host.Run(3);
            Player.Stand(new Vector3(0, 0, -15));
            Assert.True(Host.RunUntil(() => !doors.Any(d => d.doorOpen), 6));

            var restroom = World.restroomDoor;
            Player.Stand(new Vector3(15, 0, 7));
            Player.Use(restroom);
            // The player opens the restroom door by hand; it opens at once.
            Assert.True(restroom.doorOpen);
            // A walk-in sent to the toilet, past the market's doors (the player is too far for
            // them to stay open).
            Vector3 entry = World.station.customerSpawnPointReference.position;
            // A walk-in is a customer without a car, within 2 m of the spawn point, heading to buy
            // or to the toilet.
            System.Func<StationCustomer, bool> walkIn = c => !c.stationCar && Vector3.Distance(c.transform.position, entry) < 2
                && (c.stationCustomerStatus == StationCustomerStatus.ToBuying || c.stationCustomerStatus == StationCustomerStatus.ToPeeing);
            Assert.True(Host.RunUntil(() => StationCustomer.stationCustomers.Any(walkIn), 60));
            var customer = StationCustomer.stationCustomers.First(walkIn);
            // Forcing ToPeeing sends this customer to the toilet whatever it came for.
            customer.stationCustomerStatus = StationCustomerStatus.ToPeeing;

            Assert.True(Host.RunUntil(() => doors.Any(d => d.doorOpen), 15));
            // The door that opens is the one next to the customer, within 2.5 m of it.
            Assert.True(Vector3.Distance(customer.transform.position, doors.First(d => d.doorOpen).transform.position) < 2.5f);
            Assert.True(Host.RunUntil(() => !doors.Any(d => d.doorOpen), 10));

            Assert.True(Host.RunUntil(() => customer.stationCustomerStatus == StationCustomerStatus.Peeing, 20));
            // Once the customer is peeing, it holds the restroom door's lock and the door shuts
            // within a second, though the player had opened it.
            Assert.Same(customer, restroom.GetComponent<AutoDoor>().locker);
            Assert.True(Host.RunUntil(() => !restroom.doorOpen, 1));
        }

        [Fact]
        public void TheDoorStaysShutUntilTheMailTutorialIsDone()
        {
            // The notice's clock starts afresh, as in a new run of the game (and is left so).
            TutorialManager.lastTutorialNotificationTime = 0;
            Assert.True(Game.NewGame("Test", DifficultyManager.Difficulty.Medium));
            // Dismisses the first prompt of the new game; the mail tutorial is still not done.
            Player.Click("OK");
            Player.Use(World.homeDoor);
            Host.Run(2.5f);
            Assert.False(World.homeDoor.doorOpen);
            Assert.True(Sent("You need to complete tutorial first"));
            // Resets the clock again so the notice's timing does not carry into later tests.
            TutorialManager.lastTutorialNotificationTime = 0;
        }

        // ---- X5 PC ----

        /// <summary>A table with the PC's parts delivered beside it (all or all but one) at home.</summary>
        static ComputerPartMain Desk(params string[] parts)
        {
            // The desk sits 3 m along x from home; each part has an x and z offset from the table,
            // and only the parts named are spawned.
            var at = World.home.position + new Vector3(3, 0, 0);
            var spots = new[] { ("Monitor", -0.3f, 0.9f), ("Computer Case", 1.1f, 0.3f), ("Keyboard", 0.3f, 0.9f), ("Mouse", 0.8f, 0.9f), ("Office Chair", 1.5f, -0.8f) };
            foreach (var (part, x, z) in spots.Where(s => parts.Contains(s.Item1)))
            {
                Object.Instantiate(Item(part), at + new Vector3(x, 0, z), Quaternion.identity);
            }
            // The table looks for its parts while the player is near.
            Player.Stand(at + new Vector3(0, 0, -3));
            // The table is placed last, after its parts are down and the player is near.
            return Object.Instantiate(Item("Table"), at, Quaternion.identity).GetComponent<ComputerPartMain>();
        }

        [Fact]
        public void PartsSetBesideTheTableMakeAPcThatFUses()
        {
            Open();
            var pc = Desk("Monitor", "Computer Case", "Keyboard", "Mouse", "Office Chair");
            // With every part present the PC completes within two seconds, the list of missing
            // parts stays hidden, and the PC Setup achievement is given.
            Assert.True(Host.RunUntil(() => pc.IsCompleted, 2));
            Assert.False(pc.content.GetComponentInParent<Canvas>(true).enabled);
            Assert.True(Achieved("PC Setup"));

            Player.Use(pc, KeyCode.F);
            Assert.Same(pc, ComputerPartMain.IsUsing);
            var monitor = pc.GetMonitor();
            Host.Run(1);
            Assert.True(monitor.canvasObject.activeSelf);
            // One second lets the camera reach the monitor's camera reference, within 0.1 m.
            Assert.True(Vector3.Distance(Camera.main.transform.position, monitor.cameraPositionReference.position) < 0.1f);
            Player.Press(KeyCode.Escape);
            Assert.False(ComputerPartMain.IsUsing);
            Assert.False(monitor.canvasObject.activeSelf);
        }

        [Fact]
        public void APcMissingAPartListsItAndCannotBeUsed()
        {
            Open();
            var pc = Desk("Monitor", "Computer Case", "Keyboard", "Office Chair");
            Host.Run(1.5f);
            Assert.False(pc.IsCompleted);
            Assert.True(pc.content.GetComponentInParent<Canvas>(true).enabled);
            // Rows follow the order of the desk's parts, Monitor, Computer Case, Keyboard, Mouse,
            // Office Chair, so the missing mouse is the fourth row, 0/1.
            Assert.Equal(new[] { "1/1", "1/1", "1/1", "0/1", "1/1" }, pc.content.GetComponentsInChildren<UIContent>().Select(r => r.nameText.text));
            Player.Use(pc, KeyCode.F);
            Assert.False(ComputerPartMain.IsUsing);
        }

        // ---- X6 TV ----

        static TelevisionEditPanel TvPanel => World.ui.televisionPanelObject.GetComponent<TelevisionEditPanel>();

        static void Click(Component parent, string name) =>
            Player.Click(parent.GetComponentsInChildren<Button>().First(b => b.name == name));

        [Fact]
        public void TheTelevisionPlaysTheUrlSetInItsPanelAndTheSyncedSetsFollow()
        {
            Open();
            var market = World.marketTv;
            var home = World.homeTv;
            var panel = TvPanel;
            Player.Use(market);
            Assert.True(panel.gameObject.activeSelf);
            Assert.Same(market, Television.current);
            // Turning on sync makes the market set the sync source.
            panel.syncToggle.isOn = true;
            Assert.Same(market, Television.sync);
            panel.volumeSlider.value = 0.3f;
            Assert.Equal(0.3f, market.audioSource.volume);

            const string url = "https://www.youtube.com/watch?v=abc";
            // Typing the address plays it on the market set and also on the home set, which
            // follows the sync source.
            Type(panel.tMP_InputField, url);
            Assert.True(market.videoPlayer.isPlaying);
            Assert.Equal(url, market.videoPlayer.url);
            Assert.True(home.videoPlayer.isPlaying);
            Assert.Equal(url, home.videoPlayer.url);
            Assert.Equal("Stop", panel.playOrStopText.text);
            Assert.True(Sent("Loading"));

            // The Play button toggles: while a video plays it stops both sets and the label
            // changes to Start.
            Click(panel, "Play");
            Assert.False(market.videoPlayer.isPlaying);
            Assert.False(home.videoPlayer.isPlaying);
            Assert.Equal("Start", panel.playOrStopText.text);
            Click(panel, "Close");
            Assert.False(panel.gameObject.activeSelf);

            // A set put up while syncing plays the sync source's url, not the one last edited.
            Player.Use(home);
            // The home set is given a different address, but the set added next still takes the
            // market set's address, since the market set is the sync source.
            Type(panel.tMP_InputField, "https://www.youtube.com/watch?v=def");
            var added = Parts.Television(new GameObject("Television"));
            Host.Frame();
            Assert.Equal(url, added.videoPlayer.url);
        }

        [Fact]
        public void TheTelevisionIsOffWhileTheElectricBillIsUnpaid()
        {
            Open();
            var tv = World.marketTv;
            Player.Use(tv);
            Type(TvPanel.tMP_InputField, "https://www.youtube.com/watch?v=abc");
            Assert.True(tv.videoPlayer.isPlaying);
            // An unpaid electric bill of 30; after 2.1 s the set has stopped.
            BillsManager.instance.OnBill(BillsManager.BillType.Electric, 30);
            Host.Run(2.1f);
            Assert.False(tv.videoPlayer.isPlaying);

            // A new address does not start playback while the bill is unpaid, and the "Bill
            // Exists" notice is sent.
            Type(TvPanel.tMP_InputField, "https://www.youtube.com/watch?v=def");
            Assert.False(tv.videoPlayer.isPlaying);
            Assert.True(Sent("Bill Exists"));
        }

        // ---- X7 signs ----

        [Fact]
        public void RenamingTheStationOnItsSignShowsTheNameAndPrices()
        {
            Open();
            // Fuel's price multiplier is set to 1.25 before the sign is read.
            PriceManager.instance.GetPrice(PriceManager.PriceType.Fuel).multiplier = 1.25f;
            Player.Use(World.stationSign);
            var panel = World.ui.stationSignEditPanelObject.GetComponent<StationSignEditPanel>();
            Assert.True(panel.gameObject.activeSelf);
            Assert.Equal("Roadside Station", panel.nameInputField.text);
            Type(panel.nameInputField, "Joe's Gas");
            Assert.Equal("Joe's Gas", World.station.stationName);

            // 2.1 s for the sign to show the new name and price.
            Host.Run(2.1f);
            var sign = World.stationSign;
            Assert.Equal("Joe's Gas", sign.nameTexts[0].text);
            // The price shown is fuelPricePerGallon times 1.25, to two decimals, followed by "$".
            Assert.Equal((World.station.fuelPricePerGallon * 1.25f).ToString("N2") + "$", sign.priceTexts[0].text);
        }

        [Fact]
        public void EditingASignsTextShowsItOnTheSign()
        {
            Open();
            var sign = Place<Sign>("Sign", new Vector3(-3, 0, 2));
            Player.Use(sign);
            var panel = World.ui.signEditPanel;
            Assert.True(panel.gameObject.activeSelf);
            // Entering the text closes the edit panel.
            Type(panel.GetComponentInChildren<TMP_InputField>(), "Open 24/7");
            Assert.False(panel.gameObject.activeSelf);
            Host.Run(2.1f);
            Assert.Equal("Open 24/7", sign.nameText.text);
        }

        // ---- X8 music ----

        /// <summary>Saves and goes back to the main menu from the pause menu, past the loading screen.</summary>
        static void MainMenu()
        {
            Player.Press(KeyCode.Escape);
            Player.Click("Main Menu");
            var load = Object.FindObjectOfType<LoadManager>();
            // Waits up to 10 s for the loading bar to fill, then presses the key the loader
            // prompts for.
            Assert.True(Host.RunUntil(() => load.loadingBar.value >= 1, 10));
            Host.Press(load.userPromptKey);
            // MenuManager.instance reads as false until the menu's manager exists; one more second
            // lets the menu start.
            Assert.True(Host.RunUntil(() => MenuManager.instance, 5));
            Host.Run(1);
        }

        [Fact]
        public void TheMenuMusicFadesOutInTheGameAndTheNextTrackPlaysBackInTheMenu()
        {
            Host.Frame();
            var music = MusicPlayer.instance;
            var source = music.GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            Assert.Equal("Menu Theme", source.clip.name);

            Assert.True(Game.NewGame("Test", DifficultyManager.Difficulty.Medium));
            Assert.Same(music, MusicPlayer.instance);
            // The same music player survives the new game, and its track fades out within five
            // seconds.
            Assert.True(Host.RunUntil(() => !source.isPlaying, 5));

            // The menu's own player goes; the one kept across scenes plays on.
            int exceptions = Host.exceptions.Count;
            MainMenu();
            // The exception count is the same before and after the return to the menu, so the
            // menu's own player leaving threw nothing.
            Assert.Equal(exceptions, Host.exceptions.Count);
            Assert.Same(music, Object.FindObjectsOfType<MusicPlayer>().Single());
            Assert.True(source.isPlaying);
            // The kept player now plays the next track, not the menu theme.
            Assert.Equal("Station Theme", source.clip.name);
        }

        // ---- X9 photo camera and gallery ----

        static void OpenApp(string app)
        {
            // Tab opens the phone and the app is clicked by name; tests press Tab again to leave.
            Player.Press(KeyCode.Tab);
            Player.Click(app);
        }

        static UIContent[] Photos(ImagesUI gallery) => gallery.content.GetComponentsInChildren<UIContent>();

        [Fact]
        public void APhotoGoesToTheGalleryAndCanBePickedForACarListing()
        {
            Open();
            // The saved photos are a static list that outlives a test, so it is emptied first.
            CameraUI.savedImages.Clear();
            OpenApp("Camera");
            Assert.True(World.photoCamera.enabled);
            // Space takes one photo, which is added to the list and reported with a notice.
            Player.Press(KeyCode.Space);
            var photo = CameraUI.savedImages.Single();
            Assert.True(Sent("Saved to Gallery"));
            var view = World.photoCamera.targetTexture;
            Player.Press(KeyCode.Tab);
            Assert.False(World.photoCamera.enabled);
            // view was read before closing; comparing it with null through Unity's operator shows
            // the render texture was destroyed when the camera closed.
            Assert.True(view == null);

            Player.Click("Gallery");
            var gallery = World.galleryPanel;
            Assert.False(gallery.noImageTextObject.activeSelf);
            Player.Click(Photos(gallery).Single().GetComponent<Button>());
            Assert.True(gallery.previewImage.gameObject.activeSelf);
            Assert.Same(photo, gallery.previewImage.texture);
            Player.Press(KeyCode.Tab);

            // The family car's listing takes it from the picker.
            Player.Click("Trade");
            // The family car's row is the one whose name starts with "Volta".
            Player.Click(World.tradePanel.sellContent.GetComponentsInChildren<UIContent>().First(r => r.nameText.text.StartsWith("Volta")).GetComponent<Button>());
            var detail = World.tradePanel.vehicleDetailUI;
            Click(detail, "Select Image");
            Assert.True(detail.imagesUI.gameObject.activeSelf);
            Player.Click(Photos(detail.imagesUI).Single().GetComponent<Button>());
            // Picking a photo closes the picker and sets it as the car's image and the listing's
            // main image.
            Assert.False(detail.imagesUI.gameObject.activeSelf);
            Assert.Same(photo, World.familyCar.image);
            Assert.Same(photo, detail.mainRawImage.texture);
        }

        [Fact]
        public void AListingPhotoNeedsAPhotoFirstAndADeletedOneLeavesTheGallery()
        {
            Open();
            CameraUI.savedImages.Clear();
            OpenApp("Trade");
            Player.Click(World.tradePanel.sellContent.GetComponentsInChildren<UIContent>().First(r => r.nameText.text.StartsWith("Volta")).GetComponent<Button>());
            var detail = World.tradePanel.vehicleDetailUI;
            Click(detail, "Select Image");
            // With no photos, the picker stays shut and the notice asks for a photo first.
            Assert.True(Sent("You Should Take Photo First"));
            Assert.False(detail.imagesUI.gameObject.activeSelf);
            Player.Press(KeyCode.Tab);

            Player.Click("Camera");
            Player.Press(KeyCode.Space);
            Player.Press(KeyCode.Tab);
            Player.Click("Gallery");
            // Each gallery row has its own Delete button; one frame lets the list rebuild.
            Click(Photos(World.galleryPanel).Single(), "Delete");
            Host.Frame();
            Assert.Empty(CameraUI.savedImages);
            Assert.Empty(Photos(World.galleryPanel));
            // With the last photo gone, the list is empty and the no-image text shows.
            Assert.True(World.galleryPanel.noImageTextObject.activeSelf);
        }

        // ---- X11 difficulty ----

        [Fact]
        public void AHardGameCostsHalfAgainAndStaysHardWhenContinued()
        {
            // Tooltips are turned off before the new game starts.
            PlayerPrefs.SetInt("ToolTips", 0);
            Assert.True(Game.NewGame("Hard", DifficultyManager.Difficulty.Hard));
            Assert.True(Achieved("Hard Mode"));
            // A Hard game has a 50-minute day cycle.
            Assert.Equal(50, EnviroSkyMgr.instance.Time.cycleLengthInMinutes);
            Money = 1000;
            Player.Face(World.forSaleSign.transform);
            // Holding E on the for-sale sign for 2.5 s buys the station.
            Player.Hold(KeyCode.E, 2.5f);
            Assert.True(World.station.ownedByPlayer);
            // The price of 500 times 1.5 is 750, so 1000 leaves 250.
            Assert.Equal(1000 - 500 * 1.5f, Money);

            // Main Menu saves the paused game on the way out.
            MainMenu();
            Assert.True(Game.Continue());
            Assert.Equal(DifficultyManager.Difficulty.Hard, DifficultyManager.instance.difficulty);
            Assert.True(World.station.ownedByPlayer);
            // The continued game keeps Hard, the bought station and the 250.
            Assert.Equal(1000 - 500 * 1.5f, Money);
        }

        // ---- X12 achievements and stats ----

        [Fact]
        public void OrdersAndEarningsCountInTheSteamStatsAndAchievements()
        {
            Open();
            Money = 9000;
            OpenApp("Shop");
            var shop = World.orderPanel;
            foreach (var name in new[] { "Vending Machine", "Cat Decoration" })
            {
                // Each item's row is found by the start of its name and added to the order, with a
                // frame between adds.
                Click(shop.content.GetComponentsInChildren<UIContent>().First(r => r.nameText.text.StartsWith(name)), "Add");
                Host.Frame();
            }
            Player.Click("Order");
            // The vending machine's stat and the Pop Cat achievement count as soon as Order is
            // clicked.
            Assert.Equal(1, Stat("stat_buyvendingmachine"));
            Assert.True(Achieved("Pop Cat"));
            // Each order counts once it is on its way (the first after about 50 s).
            Assert.True(Host.RunUntil(() => Stat("stat_order") == 1, 60));
            Player.Press(KeyCode.Tab);
            // Two Tabs leave the shop and close the phone.
            Player.Press(KeyCode.Tab);

            Assert.False(Achieved("Earn Your First 10K"));
            // 12000 in the till; holding F at the register for 1.5 s takes it into the player's
            // money.
            World.station.moneyInCash = 12000;
            Player.Stand(World.register.cashierPositionReference.position);
            Player.LookAt(Player.Centre(World.till));
            Player.Hold(KeyCode.F, 1.5f);
            Assert.Equal(20520, Money, 1);
            Assert.True(Achieved("Earn Your First 10K"));
            // That one collection passes both the 10K and the 20K marks, so both achievements are
            // given at once.
            Assert.True(Achieved("Earn Your First 20K"));
        }

        // ---- X13 admin panel ----

        [Fact]
        public void F1LeavesTheAdminPanelShutOutsideDebugBuilds()
        {
            Open();
            Player.Press(KeyCode.F1);
            Host.Frame();
            // F1 leaves the admin panel shut, the player canvas on and the UI not disabled.
            Assert.False(World.adminPanel.gameObject.activeSelf);
            Assert.True(World.ui.playerCanvas.enabled);
            Assert.False(AdminPanel.disableUI);
        }

        // ---- X10 emergency panel ----

        [Fact]
        public void TheEmergencyAppPutsBackThePlayerTrafficCustomersWorkersCartToolsRepairAndCars()
        {
            Open();
            var station = World.station;
            OpenApp("Workers");
            // Hires the worker of that name from the list of workers for hire.
            Click(World.workersPanel.contentForHire.GetComponentsInChildren<UIContent>().First(r => r.nameText.text == "Sam"), "Hire");
            Player.Press(KeyCode.Tab);
            Player.Press(KeyCode.Tab);
            // Sam at work, cars at the station, one on its way in.
            Assert.True(Host.RunUntil(() => station.workers.Count > 0 && Object.FindObjectsOfType<StationCar>().Any(c => c.stationCarStatus != StationCarStatus.Idle), 60));
            var density = Object.FindObjectOfType<GleyTrafficSystem.DensityManager>();
            // The traffic system's list holds the same vehicles as the world's traffic before the
            // reset.
            Assert.Equal(World.traffic, density.trafficVehicles.GetVehicleList());
            // Everything astray.
            var sam = station.workers[0];
            // The worker, cart, hammer, family car and player are all moved away from where they
            // belong.
            sam.navMeshAgent.Warp(new Vector3(40, 0, 40));
            Vector3 cartHome = World.cart.transform.position;
            World.cart.transform.position += new Vector3(8, 0, 3);
            World.hammer.transform.position = new Vector3(40, 0, 30);
            World.familyCar.transform.position = new Vector3(0, 0, 40);
            Player.Stand(new Vector3(50, 0, 50));

            OpenApp("Emergency");
            var panel = World.emergencyPanel;
            Vector3 spawn = station.customerSpawnPointReference.position;
            Click(panel, "OnClickToResetMyPosition");
            // The player is put at the customer spawn point, one metre up.
            Assert.Equal(spawn + Vector3.up, World.player.transform.position);
            Assert.True(Sent("Position Resetted"));

            // A car stuck on the lift.
            var car = Object.FindObjectsOfType<StationCar>().First();
            // Putting a car on the repair bay stands for one stuck there; resetting the repair
            // destroys it.
            World.repairBay.current = car;
            Click(panel, "OnClickToResetRepair");
            Host.Frame();
            Assert.False(car);
            Click(panel, "OnClickToResetTraffic");
            Host.Frame();
            // After the traffic reset every station car is Idle, the traffic list is empty and
            // every traffic vehicle is inactive.
            Assert.All(Object.FindObjectsOfType<StationCar>(), c => Assert.Equal(StationCarStatus.Idle, c.stationCarStatus));
            Assert.Empty(density.trafficVehicles.GetVehicleList());
            Assert.All(World.traffic, t => Assert.False(t.gameObject.activeSelf));
            Assert.True(Sent("Traffic Resetted"));
            Assert.True(Achieved("Reset Traffic"));

            Click(panel, "OnClickToResetCustomers");
            Host.Frame();
            // Resetting customers removes every one of them after a frame.
            Assert.Empty(Object.FindObjectsOfType<StationCustomer>());

            Click(panel, "OnClickToResetWorkers");
            // The worker is put at the customer spawn point and set Idle.
            Assert.Equal(spawn, sam.transform.position);
            Assert.Equal(WorkerState.Idle, sam.workerState);
            Click(panel, "OnClickToResetCart");
            Assert.Equal(cartHome, World.cart.transform.position);
            Click(panel, "OnClickToResetTools");
            // Tools go to the order spawn point.
            Assert.Equal(station.orderSpawnPointReference.position, World.hammer.transform.position);
            Click(panel, "OnClickToResetMyCars");
            // The family car goes to the first car position reference.
            Assert.Equal(GameManager.instance.carPositionReferences[0].position, World.familyCar.transform.position);
            Assert.True(Sent("Cars sent to home"));
        }

        [Fact]
        public void TheCarsStayPutUntilTheCarSaleTutorialIsDone()
        {
            Assert.True(Game.NewGame("Test", DifficultyManager.Difficulty.Medium));
            Player.Click("OK");
            var car = World.familyCar;
            car.transform.position = new Vector3(0, 0, 40);
            OpenApp("Emergency");
            Click(World.emergencyPanel, "OnClickToResetMyCars");
            // With the car sale tutorial not done, the car stays within 0.1 m of where it was and
            // no notice is sent.
            Assert.True(Vector3.Distance(new Vector3(0, 0, 40), car.transform.position) < 0.1f);
            Assert.False(Sent("Cars sent to home"));
        }

        // ---- X14 portal ----

        [Fact]
        public void WalkingIntoThePortalTellsNothingButCounts()
        {
            Open();
            var portal = World.portal;
            // Stands 4 m in front of the portal and looks 1.5 m above its base.
            Player.Stand(portal.transform.position + portal.transform.forward * 4);
            Player.LookAt(portal.transform.position + Vector3.up * 1.5f);
            // It grows back as the player comes near.
            Host.Run(2);
            // After two seconds nearby, the portal's particles play again.
            Assert.True(portal.pt.isPlaying);
            Host.SetAxis("Vertical", 1);
            Assert.True(Host.RunUntil(() => Sent("Unfortunately we can't tell that"), 3));
            // The axis is set back to 0 so the player stops walking.
            Host.SetAxis("Vertical", 0);
            Assert.True(Achieved("Found The Portal"));
        }

        // ---- X15 arcade, bench and vending machine ----

        [Fact]
        public void CustomersBuyFromTheStockedVendingMachinePlayTheArcadeAndSitOnTheBench()
        {
            Open();
            var station = World.station;
            // Each part is turned 180 degrees about the vertical axis.
            var machine = Place<VendingMachine>("Vending Machine", new Vector3(4, 0, 3), 180);
            var arcade = Place<ArcadeMachine>("Arcade Machine", new Vector3(7, 0, 3), 180);
            var bench = Place<Bench>("Bench", new Vector3(-4, 0, 3), 180);
            var cola = Carry(Item("Cola"), new Vector3(4, 0, 0));
            Player.Use(machine);
            // Using the machine with the cola in hand stocks it with one cola and takes the cola
            // from the player.
            Assert.Equal(new[] { "Cola" }, machine.itemsInside);
            Assert.False(cola);

            // Out by the road, too far for their payments to come straight to the player; a
            // well-rated station, so more customers come.
            Player.Stand(new Vector3(0, 0, -25));
            // Reputation level 2 makes it a well-rated station.
            ReputationManager.instance.level = 2;
            float last = station.moneyInCash, vended = -1, played = -1;
            bool sat = false;
            Assert.True(Host.RunUntil(() =>
            {
                // paid is the change in the station's cash since the last frame; vended and played
                // keep the change on the frame the machine first empties and the arcade first
                // shows play, and -1 means not yet.
                float paid = station.moneyInCash - last;
                last = station.moneyInCash;
                if (vended < 0 && machine.itemsInside.Count == 0) vended = paid;
                if (played < 0 && arcade.playingVisualObject.activeSelf) played = paid;
                // sat stays true once any customer is seen on the bench in the Bench state.
                sat |= bench.customer && bench.customer.stationCustomerStatus == StationCustomerStatus.Bench;
                return vended >= 0 && played >= 0 && sat;
            }, 150));
            Assert.Equal(2.5f, vended, 2);
            // The cola sold brought 2.5 and a game on the arcade brought 5.
            Assert.Equal(5, played, 2);
        }

        [Fact]
        public void TheVendingMachineTakesOnlyWhatItSellsAndNoMoreThanItHolds()
        {
            Open();
            var machine = Place<VendingMachine>("Vending Machine", new Vector3(4, 0, 3), 180);
            var sandwich = Carry(Item("Sandwich"), new Vector3(4, 0, 0));
            Player.Use(machine);
            Assert.Empty(machine.itemsInside);
            // The machine takes no sandwich: it stays in hand, and G drops it.
            Assert.Same(sandwich.GetComponent<Pickable>(), Pickable.current);
            Player.Press(KeyCode.G);

            // Twenty waters fill the machine, so the cola is refused and stays in hand.
            machine.itemsInside.AddRange(Enumerable.Repeat("Water", 20));
            var cola = Carry(Item("Cola"), new Vector3(3, 0, 0));
            Player.Use(machine);
            Assert.Equal(20, machine.itemsInside.Count);
            Assert.True(cola);
        }

        // ---- X16 drinks and lamps ----

        [Fact]
        public void CoffeeKeepsThePlayerAwakeAndBeerMakesThemDrunk()
        {
            Open();
            Money = 100;
            Coffee.drunkAmount = 0;
            Player.Use(World.coffeeBartender);
            // Up to four seconds for the bought coffee to be in hand as equipment 6.
            Assert.True(Host.RunUntil(() => PlayerEquipment.instance.current == 6, 4));
            Assert.True(World.ui.canEyeBlink);
            Player.Press(KeyCode.Mouse0);
            // Drinking it with the left mouse button stops the eyes blinking, and 1.6 s later the
            // hands are empty.
            Assert.False(World.ui.canEyeBlink);
            Host.Run(1.6f);
            Assert.Equal(-1, PlayerEquipment.instance.current);

            Player.Use(World.beerBartender);
            Assert.True(Host.RunUntil(() => PlayerEquipment.instance.current == 7, 4));
            // The coffee and the beer, 5 and 8, taken from 100 leave 87.
            Assert.Equal(100 - 5 - 8, Money);
            Player.Press(KeyCode.Mouse0);
            // The beer raises drunkAmount to 20 and gives the Get Drunk achievement.
            Assert.Equal(20, Coffee.drunkAmount, 0);
            Assert.True(Achieved("Get Drunk"));
            Host.Run(3);
            Assert.True(World.ui.volume.TryGet<UnityEngine.Rendering.Universal.ChromaticAberration>(out var blur));
            // After three seconds the chromatic aberration on the UI volume is above 0.5.
            Assert.True(blur.intensity.value > 0.5f);
        }

        [Fact]
        public void HoldingFOnALampDimsItWithTheMouse()
        {
            Open();
            var lamp = Place<AutoLight>("Street Lamp", new Vector3(-3, 0, 0));
            var light = lamp.GetComponentInChildren<Light>();
            Host.Frame();
            Player.Face(lamp);
            // Mouse Y at -1 while F is held for half a second dims the lamp; the axis is set back
            // to 0 after.
            Host.SetAxis("Mouse Y", -1);
            Player.Hold(KeyCode.F, 0.5f);
            Host.SetAxis("Mouse Y", 0);
            // 30 at first, dimmed as far as it goes: 20 less.
            Assert.Equal(10, light.intensity);
            // The interaction slider runs up to 1.
            Assert.Equal(1, World.ui.interactionSlider.maxValue);
        }

        [Fact]
        public void ALampIsNotDimmedWithAToolInHand()
        {
            Open();
            var lamp = Place<AutoLight>("Street Lamp", new Vector3(-3, 0, 0));
            Carry(Item("Bat"), new Vector3(-3, 0, -2));
            Player.Face(lamp);
            Host.SetAxis("Mouse Y", -1);
            Player.Hold(KeyCode.F, 0.5f);
            Host.SetAxis("Mouse Y", 0);
            // With a bat in hand the same hold leaves the light at its first 30.
            Assert.Equal(30, lamp.GetComponentInChildren<Light>().intensity);
        }

        // ---- X17 cart ----

        /// <summary>A box of the order put down beside the cart, as the courier leaves it.</summary>
        static Box BesideTheCart(string name, int amount)
        {
            // The box is put 1.5 m to the cart's right and given a Box initialized from the named
            // order with the amount.
            var at = World.cart.transform.position + World.cart.transform.right * 1.5f;
            var go = Object.Instantiate(GameManager.instance.cardboardBoxObject, at, Quaternion.identity);
            var box = go.AddComponent<Box>();
            box.Initialize(OrderManager.instance.GetOrder(name), amount);
            go.GetComponent<Pickable>().pickableName = name;
            // Setting the pickable's name and type makes it a placeable item; one frame lets it
            // settle.
            go.GetComponent<Pickable>().pickableType = PickableType.Placeable;
            Host.Frame();
            return box;
        }

        [Fact]
        public void HoldingEDrivesTheCartWithTheBoxesBesideIt()
        {
            Open();
            var cart = World.cart;
            var box = BesideTheCart("Cola", 5);
            Player.Face(cart);
            // Holding E for 1.2 s puts the player in the cart, and the box beside it becomes the
            // cart's child.
            Player.Hold(KeyCode.E, 1.2f);
            Assert.Same(cart, Cart.isUsing);
            Assert.Same(cart.transform, box.transform.parent);
            Assert.True(Vector3.Distance(Camera.main.transform.position, cart.sitPosition.position) < 0.1f);

            Vector3 start = cart.transform.position;
            Host.SetAxis("Vertical", 1);
            Host.Run(2);
            Host.SetAxis("Vertical", 0);
            // Two seconds forward moves the cart more than 3 m along z, and the box stays 1.5 m
            // from it.
            Assert.True(cart.transform.position.z - start.z > 3);
            Assert.Equal(1.5f, Vector3.Distance(box.transform.position, cart.transform.position), 1);

            Host.Run(1);
            Player.Press(KeyCode.E);
            Assert.Null(Cart.isUsing);
            // Leaving with E drops the box from the cart, brings back the player's camera and
            // turns the controller back on.
            Assert.Null(box.transform.parent);
            Assert.Same(World.camera, Camera.main);
            Assert.True(World.player.GetComponent<CharacterController>().enabled);
        }

        [Fact]
        public void HoldingFOnTheCartSendsTheBoxesBesideItToTheWarehouseAndBackWithinFifteenSeconds()
        {
            Open();
            var cart = World.cart;
            var box = BesideTheCart("Cola", 5);
            Player.Face(cart);
            Player.Hold(KeyCode.F, 1.2f);
            Vector3 warehouse = GameManager.instance.warehouseItemPositionReference.position;
            // Holding F for 1.2 s moves the box to within 0.6 m of the warehouse point and sends
            // "Boxes Sent".
            Assert.True(Vector3.Distance(box.transform.position, warehouse) < 0.6f);
            Assert.True(Sent("Boxes Sent"));

            Player.Face(cart);
            Player.Hold(KeyCode.F, 1.2f);
            // A second hold brings it back, 2 m above the cart.
            Assert.True(Vector3.Distance(box.transform.position, cart.transform.position + Vector3.up * 2) < 0.6f);
        }

        [Fact]
        public void TheCartNeedsAFullSecondsHoldAndBoxesBesideItToSend()
        {
            Open();
            var cart = World.cart;
            Player.Face(cart);
            // Half a second of E is too short to get in.
            Player.Hold(KeyCode.E, 0.5f);
            Assert.Null(Cart.isUsing);
            Player.Hold(KeyCode.F, 1.2f);
            // With no boxes beside the cart, holding F sends nothing.
            Assert.False(Sent("Boxes Sent"));
        }

        // ---- X18 gems ----

        [Fact]
        public void WalkingIntoAGemCollectsItAndTheHudCountsIt()
        {
            Open();
            var counter = World.collectableCounter;
            // The counter starts at 0 of 3.
            Assert.Equal("0/3", counter.countText.text);
            var gem = World.gems[0];
            Player.Stand(gem.transform.position);
            Host.Run(0.5f);
            // Standing on the gem for half a second destroys it, and the counter shows 1/3.
            Assert.False(gem);
            Assert.Equal(1, counter.count);
            Assert.Equal("1/3", counter.countText.text);
        }
    }
}
