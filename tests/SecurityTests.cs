/*
 * Drives the game through the Host and Player helpers to check security cameras, thieves and
 * police, tool handling and carrying, durability and switches from start to finish. Each test
 * opens the station and builds its scene with the shared helpers Put, BoxOf, Bought, Place and
 * PickUpTool. Each of these helpers steps one frame, so the new objects have started before the
 * test acts on them. The test then presses, holds and clicks, and advances time with Host until a
 * condition holds or a time limit runs out. Singletons such as PlayerEquipment, Box.boxes and
 * BillsManager hold the state that the assertions read after each input.
 */
using System.Linq;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using EasyBuildSystem.Features.Runtime.Buildings.Placer;
using Example;
using Group3d.Notifications;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Security, tools and carrying, durability and switches (U8–U10).</summary>
    public class SecurityTests : GameTest
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one. Clearing the
        /// static list stops notifications from an earlier test from satisfying a Sent check in a
        /// later one.
        /// </summary>
        public SecurityTests() => Notifications.sent.Clear();

        /// <summary>
        /// An expression-bodied property reads the singleton on every access, so it always sees the
        /// instance of the station that is currently open.
        /// </summary>
        static PlayerEquipment Equipment => PlayerEquipment.instance;

        /// <summary>The station open, with thieves off in the settings (loose boxes stay put).</summary>
        void Open()
        {
            // The setting is stored before OpenStation, so it is already in place when the station
            // opens. The thief test calls OpenStation directly, which keeps thieves on.
            PlayerPrefs.SetInt("Thief", 0);
            OpenStation();
        }

        // Where new things are put down for the player: open ground by the market.
        static readonly Vector3 spot = new Vector3(6, 0, 4);

        /// <summary>
        /// Looks up the item prefab by name, places it with no rotation, and steps a frame so its
        /// start-up code has run before a test uses it.
        /// </summary>
        static GameObject Put(string item, Vector3 at)
        {
            var go = Object.Instantiate(World.prefabs.items[item], at, Quaternion.identity);
            Host.Frame();
            return go;
        }

        /// <summary>Puts a new tool down and picks it up with E.</summary>
        static Equippable PickUpTool(string name)
        {
            // Player.Use is the E interaction, so the tool goes through the same pick-up path as
            // in play.
            var tool = Put(name, spot).GetComponent<Equippable>();
            Player.Use(tool);
            return tool;
        }

        /// <summary>A box of the order as the courier leaves it (a part's box keeps its part).</summary>
        static Box BoxOf(string order, Vector3 at, int amount = 1)
        {
            // Builds the courier's box from the cardboard prefab and adds Box at runtime.
            // Initialize must run before its order is read below.
            var go = Object.Instantiate(GameManager.instance.cardboardBoxObject, at, Quaternion.identity);
            var box = go.AddComponent<Box>();
            box.Initialize(OrderManager.instance.GetOrder(order), amount);
            var pickable = go.GetComponent<Pickable>();
            // The Pickable takes the order's name and building part. A part's box therefore
            // carries the prefab that the hammer and the placement test check.
            pickable.pickableName = order;
            pickable.buildingPart = box.order.buildingPart;
            // Unity's bool conversion treats a missing part as false. An order without a part
            // becomes a Placeable, carried and put down like a decoration.
            if (!pickable.buildingPart) pickable.pickableType = PickableType.Placeable;
            Host.Frame();
            return box;
        }

        /// <summary>A box bought at a crate: it can be sent to the station, or home for house goods.</summary>
        static Box Bought(string order, Vector3 at)
        {
            var box = BoxOf(order, at, 5);
            // Sets teleportToStation for every category except "House". House goods keep it false,
            // so they are sent home instead, as the summary says.
            box.gameObject.AddComponent<TeleportIT>().teleportToStation = box.order.category != "House";
            return box;
        }

        /// <summary>
        /// Places the prefab through BuildingManager with no rotation and unit scale, then returns
        /// the component T. GetComponent gives null if the part has no T, so callers pick a
        /// component the part has, such as Durability.
        /// </summary>
        static T Place<T>(string part, Vector3 at) where T : Component
        {
            var placed = BuildingManager.Instance.PlaceBuildingPart(World.prefabs.parts[part], at, Quaternion.identity, Vector3.one, false).GetComponent<T>();
            Host.Frame();
            return placed;
        }

        /// <summary>The bat's swing reaching its hit frame (the animation event) while the mouse is held.</summary>
        static void Swing(Vector3 at)
        {
            // The mouse is held and the aim is set first. The assertion then confirms the swing
            // really started before OnHit runs the hit frame, as the animation event would.
            // equipments[5] is the bat's slot, which EOnAToolPutsItInItsSlotAndInHand checks.
            Host.Hold(KeyCode.Mouse0);
            Player.LookAt(at);
            var bat = Equipment.equipments[5].visualObject.GetComponent<Bat>();
            Assert.True(bat.animator.GetBool("Using"));
            bat.OnHit();
            Host.Release(KeyCode.Mouse0);
            Host.Frame();
        }

        // ---- U8 security ----

        [Fact]
        public void TheSecurityAppShowsEachCameraAndItsLiveView()
        {
            Open();
            var camera = Place<SecurityCamera>("Security Camera", new Vector3(-4, 0, 4));
            Player.Press(KeyCode.Tab);
            Player.Click("Security");
            // One and a half seconds lets the app render and copy its thumbnails.
            Host.Run(1.5f);
            var panel = World.securityPanel;
            var slot = panel.cameraSlots[0];
            // With one camera placed, only the first of the six slots shows an image.
            Assert.Equal(new[] { true, false, false, false, false, false }, panel.cameraSlots.Select(s => s.rawImage.gameObject.activeSelf));
            Assert.False(panel.noCameraInfoObject.activeSelf);
            Assert.Same(camera, slot.securityCamera);
            // The thumbnail is a copy of one rendered frame, at a fifth of full size.
            var thumbnail = Assert.IsType<RenderTexture>(slot.rawImage.texture);
            Assert.NotSame(slot.renderTexture, thumbnail);
            // One fifth of 1920 × 1080 is 384 × 216.
            Assert.Equal((384, 216), (thumbnail.width, thumbnail.height));
            // The camera's own Camera object is switched off once the thumbnail has been copied.
            // It only renders again for the live view.
            Assert.False(camera.cam.gameObject.activeSelf);

            Player.Click(slot.rawImage.GetComponent<Button>());
            Assert.True(panel.playCameraPanel.activeSelf);
            Assert.Same(slot.renderTexture, panel.playRawImage.texture);
            // The live view and the panel share the slot's renderTexture, so what the camera
            // renders is shown directly.
            Assert.Same(slot.renderTexture, camera.cam.targetTexture);
            Assert.True(camera.cam.gameObject.activeSelf);
            Player.Click("Close");
            Assert.False(panel.playCameraPanel.activeSelf);
            Assert.False(camera.cam.gameObject.activeSelf);

            // Tab leaves the app: the live view closes with it and the camera stops.
            Player.Click(slot.rawImage.GetComponent<Button>());
            Player.Press(KeyCode.Tab);
            Assert.False(panel.gameObject.activeSelf);
            Assert.False(panel.playCameraPanel.activeSelf);
            Assert.False(camera.cam.gameObject.activeSelf);

            // Opened again, the new thumbnail replaces the old one, which is destroyed.
            Player.Click("Security");
            Host.Run(1.5f);
            Assert.NotSame(thumbnail, slot.rawImage.texture);
            // Unity's overloaded == reports a destroyed object as null. Assert.Null would still
            // see the C# reference, so the comparison is written out.
            Assert.True(thumbnail == null);
        }

        [Fact]
        public void CamerasAreOffWhileTheElectricBillIsUnpaid()
        {
            Open();
            var camera = Place<SecurityCamera>("Security Camera", new Vector3(-4, 0, 4));
            // OnBill adds an unpaid electric bill of 40, which is what turns the cameras off.
            BillsManager.instance.OnBill(BillsManager.BillType.Electric, 40);
            Player.Press(KeyCode.Tab);
            Player.Click("Security");
            Host.Run(2);

            var panel = World.securityPanel;
            Assert.All(panel.cameraSlots, s => Assert.False(s.rawImage.gameObject.activeSelf));
            // No slot is bound to the camera, and the camera's animator is stopped.
            Assert.Null(panel.cameraSlots[0].securityCamera);
            Assert.False(camera.animator.enabled);
        }

        [Fact]
        public void ThievesComeForABoxByTheStationABatHitGetsItBackElseTheyStealIt()
        {
            // Thieves are on (the settings' default), and the menu found the game cracked: a
            // thief comes every 10 s for each box, a security camera beside it or not.
            OpenStation();
            // The thief's 10-second cadence below holds only in this cracked state, so the test
            // checks it first.
            Assert.True(GameManager.cracked);
            float start = Time.time;
            var box = BoxOf("Chips", World.station.orderSpawnPointReference.position, 3);
            Place<SecurityCamera>("Security Camera", box.transform.position + Vector3.right * 2);
            var bat = PickUpTool("Bat");
            Player.Stand(box.transform.position + Vector3.back * 3);

            // RunUntil returns true as soon as a thief exists. The 12-second limit leaves room
            // around the 10-second arrival, which the next line pins to within half a second.
            Assert.True(Host.RunUntil(() => Thief.thief, 12));
            Assert.InRange(Time.time - start, 9.5f, 10.5f);
            var thief = Thief.thief;
            // The thief picking the box up hides the box and shows the thief's own box visual
            // instead.
            Assert.True(Host.RunUntil(() => !box.gameObject.activeSelf, 15));
            Assert.True(thief.boxVisual.activeSelf);

            int exp = ReputationManager.instance.exp;
            Swing(Player.Centre(thief));
            Assert.True(box.gameObject.activeSelf);
            Assert.False(thief.boxVisual.activeSelf);
            // The hit drops the box within 1.5 m of the thief and gives 5 reputation experience.
            Assert.True(Vector3.Distance(box.transform.position, thief.transform.position) < 1.5f);
            Assert.Equal(exp + 5, ReputationManager.instance.exp);
            Assert.True(Sent("You got thief!"));
            // A swing costs 1 durability (1.5 falls to 0.5 in AToolWearsWithUseAndBreaksAtZero),
            // so 99 is one swing from a fresh 100.
            Assert.Equal(99, bat.durability);

            // The next thief gets away with it.
            Assert.True(Host.RunUntil(() => box == null, 30));
            Assert.True(Sent("The thief stole an item"));
            Assert.True(Steamworks.SteamUserStats.GetAchievement("Get Robbed", out bool robbed) && robbed);
        }

        [Fact]
        public void NoThiefComesWithThievesOffInTheSettings()
        {
            Open();
            var box = BoxOf("Chips", World.station.orderSpawnPointReference.position, 3);
            // Twelve seconds passes the 10-second point at which a thief would appear if thieves
            // were on.
            Host.Run(12);
            Assert.Empty(Object.FindObjectsOfType<Thief>());
            Assert.True(box.gameObject.activeSelf);
        }

        [Fact]
        public void ThePoliceRaidTheShelvesForDrugsAndBillAPenalty()
        {
            Open();
            // The police come once the game has run 20 minutes: those run in one-second frames.
            Host.frameTime = Time.fixedDeltaTime = 1;
            try
            {
                Assert.True(Host.RunUntil(() => Object.FindObjectOfType<Police>(), 1300));
            }
            finally
            {
                // Restored in finally, so the rest of the test runs with the normal frame and
                // physics steps even if the wait fails.
                Host.frameTime = 1f / 30;
                Time.fixedDeltaTime = 0.02f;
            }
            var police = Object.FindObjectOfType<Police>();
            // The drugs go onto the shelf after the police have arrived, and the raid finds them
            // within 60 seconds.
            World.shelf.groceryObjects.AddRange(new[] { "Drug", "Drug" });

            Assert.True(Host.RunUntil(() => police == null, 60));
            Assert.DoesNotContain("Drug", World.shelf.groceryObjects);
            Assert.True(Sent("Drug Found"));
            // Single throws unless exactly one Penalty bill exists. This checks that the raid
            // billed once, for 200.
            Assert.Equal(200, BillsManager.bills.Single(b => b.billType == BillsManager.BillType.Penalty).payout);
        }

        // ---- U9 tools and carrying ----

        [Fact]
        public void EOnAToolPutsItInItsSlotAndInHand()
        {
            Open();
            var bat = PickUpTool("Bat");
            var slot = Equipment.equipments[5];
            // The bat's slot is 5. The world object is hidden while the in-hand visual shows.
            Assert.Equal(5, Equipment.current);
            Assert.Same(bat.gameObject, slot.realWorldObject);
            Assert.Same(bat, Equipment.GetCurrent());
            Assert.False(bat.gameObject.activeSelf);
            Assert.True(slot.visualObject.activeSelf);
        }

        [Fact]
        public void TheInventoryPanelSelectsAStoredToolAndGDropsIt()
        {
            Open();
            var bat = PickUpTool("Bat");
            var slot = Equipment.equipments[5];
            var panel = UIManager.instance.equipmentInventoryPanelObject;
            Player.Press(KeyCode.I);
            Assert.Equal(-1, Equipment.current);
            Assert.False(slot.visualObject.activeSelf);
            Assert.False(panel.activeSelf);

            Player.Press(KeyCode.I);
            Assert.True(panel.activeSelf);
            // Slot 5 holds the bat, so it is enabled and unlocked. The empty slot 0 is not
            // enabled.
            Assert.True(World.inventorySlots[5].interactable);
            Assert.False(World.inventorySlots[5].transform.Find("Locked").gameObject.activeSelf);
            Assert.False(World.inventorySlots[0].interactable);
            Player.Click(World.inventorySlots[5]);
            Assert.Equal(5, Equipment.current);
            Assert.True(slot.visualObject.activeSelf);
            Assert.False(panel.activeSelf);

            Host.Run(0.5f);
            // The hand position is read after half a second, so the visual has settled. G drops
            // the bat there. Only x and z are compared because the bat may fall after release.
            Vector3 hand = slot.visualObject.transform.position;
            Player.Press(KeyCode.G);
            Assert.Equal(-1, Equipment.current);
            Assert.Null(slot.realWorldObject);
            Assert.True(bat.gameObject.activeSelf);
            Assert.True(Vector3.Distance(new Vector3(hand.x, 0, hand.z), new Vector3(bat.transform.position.x, 0, bat.transform.position.z)) < 0.1f);
        }

        [Fact]
        public void PickingUpIsRefusedForTheToolInHandASecondOfOneStoredOrWithAToolInHand()
        {
            Open();
            var bat = PickUpTool("Bat");
            // A second bat is placed beside the first, so each refusal can be tested against it.
            var another = Put("Bat", spot + Vector3.right);
            Player.Use(another.transform);
            // The bat in hand blocks a second one, and the world copy stays active.
            Assert.True(Sent("Already Selected"));
            Assert.True(another.activeSelf);

            // With the bat put away, the refusal changes to the stored-item message. After the
            // refused pick-up the stored bat is current again.
            Player.Press(KeyCode.I);
            Player.Use(another.transform);
            Assert.True(Sent("You already have it in your inventory"));
            Assert.True(another.activeSelf);
            Assert.Same(bat.gameObject, Equipment.equipments[5].realWorldObject);
            Assert.Equal(5, Equipment.current);

            var cola = Put("Cola", spot + Vector3.left);
            // With a tool in hand, the cola is not picked up.
            Player.Use(cola.transform);
            Assert.Null(Pickable.current);
        }

        [Fact]
        public void AToolWearsWithUseAndBreaksAtZero()
        {
            Open();
            var bat = PickUpTool("Bat");
            // At 1.5 one swing leaves 0.5, and the next swing takes it below zero.
            bat.durability = 1.5f;
            Player.Face(World.trashCan);
            Swing(Player.Centre(World.trashCan));
            Assert.Equal(0.5f, bat.durability, 3);
            Assert.Equal(5, Equipment.current);

            Swing(Player.Centre(World.trashCan));
            Assert.True(Sent("Item Broken"));
            // Breaking empties the slot, hides both the hand visual and the world object, and
            // leaves no tool current.
            Assert.Equal(-1, Equipment.current);
            Assert.Null(Equipment.equipments[5].realWorldObject);
            Assert.False(Equipment.equipments[5].visualObject.activeSelf);
            Assert.False(bat.gameObject.activeSelf);

            // The hammer saves itself: broken in use, it is saved broken.
            var hammer = World.hammer;
            Player.Use(hammer);
            // Packing a part costs the hammer 3 (100 falls to 97 in the packing test). Starting at
            // 2, the click on the shelf breaks it.
            hammer.durability = 2;
            var shelf = Place<Shelf>("Shelf", new Vector3(6, 0, 0));
            Player.Face(shelf, 2);
            Player.Press(KeyCode.Mouse0);
            Assert.False(hammer.gameObject.activeSelf);
            Player.Press(KeyCode.Escape);
            Player.Click("Save");
            // ES3 returns the stored value, and 100 only if nothing was saved. -1 is how a broken
            // hammer is saved.
            Assert.Equal(-1, ES3.Load("Equippable_Hammer", 100f));
        }

        [Fact]
        public void AClickWithTheHammerPacksAPlacedPartIntoItsBox()
        {
            Open();
            // The shelf is given contents, wear and an upgrade, so the test can check what the box
            // keeps.
            var shelf = Place<Shelf>("Shelf", new Vector3(6, 0, 0));
            shelf.groceryObjects.Add("Chips");
            shelf.GetComponent<Durability>().durability = 80;
            shelf.GetComponent<UpgradeablePump>().currentUpgrade = 1;
            var hammer = PickUpTool("Hammer");
            Player.Face(shelf, 2);
            Player.Press(KeyCode.Mouse0);

            // After packing, the shelf is destroyed and exactly one Shelf box exists, one unit
            // above the shelf's spot.
            Assert.True(shelf == null);
            var box = Box.boxes.Single(b => b.order.name == "Shelf");
            Assert.Equal(new Vector3(6, 1, 0), box.transform.position, new Vector3Comparer(0.1f));
            Assert.Same(World.prefabs.parts["Shelf"], box.GetComponent<Pickable>().buildingPart);
            // The box keeps amount 1, the upgrade level and the durability of 80. The shelf's
            // Chips come out as a loose grocery object.
            Assert.Equal((1, 1, 80f), (box.amount, box.upgradeLevel, box.durability));
            Assert.Contains(GroceryObject.groceryObjects, g => g.groceryName == "Chips");
            Assert.Equal(97, hammer.durability);
        }

        [Fact]
        public void TheHammerDoesNotPackAToiletInUse()
        {
            Open();
            var toilet = Place<Toilet>("Toilet", new Vector3(6, 0, 0));
            // A customer must exist before it can be assigned to the toilet. The wait allows up to
            // 30 seconds for one.
            Assert.True(Host.RunUntil(() => StationCustomer.stationCustomers.Count > 0, 30));
            toilet.customer = StationCustomer.stationCustomers[0];
            var hammer = PickUpTool("Hammer");
            Player.Face(toilet, 2);
            Player.Press(KeyCode.Mouse0);

            Assert.True(toilet != null);
            Assert.True(Sent("Cannot be demolished while the customer is assigned"));
            Assert.DoesNotContain(Box.boxes, b => b.order.name == "Toilet");
            // The refused pack costs the hammer nothing.
            Assert.Equal(100, hammer.durability);
        }

        [Fact]
        public void ACarriedItemFollowsTheViewAndHoldingTheMouseThrowsIt()
        {
            Open();
            var cola = Put("Cola", spot).GetComponent<Pickable>();
            Player.Use(cola);
            Assert.Same(cola, Pickable.current);
            Player.Stand(new Vector3(6, 0, 2));
            Player.LookAt(new Vector3(6, 1.6f, 20));
            Host.Run(0.5f);
            var hold = World.player.GetComponent<PlayerPicking>().pickableHoldPositionTransform;
            // After half a second the carried item sits at the player's hold point, to within 1
            // cm.
            Assert.Equal(hold.position, cola.transform.position, new Vector3Comparer(0.01f));

            // Half a second's charge throws it at 10 m/s along the view.
            Host.Hold(KeyCode.Mouse0);
            Host.Run(0.5f);
            Host.Release(KeyCode.Mouse0);
            Host.Frame();
            Assert.Null(Pickable.current);
            Assert.InRange(cola.rb.velocity.z, 9.5f, 10.5f);
            Host.Run(2);
            // The range allows for drag and bounce over two seconds of flight.
            Assert.InRange(cola.transform.position.z, 8, 12);

            // Carried into a trash truck, it is gone from the hands, and the next item is picked up.
            Player.Use(cola);
            Assert.Same(cola, Pickable.current);
            // Scale zeroes y, so the trash truck spawns on the ground under the cola.
            Object.Instantiate(World.prefabs.trashCar, Vector3.Scale(cola.transform.position, new Vector3(1, 0, 1)), Quaternion.identity);
            Host.Run(0.1f);
            Assert.False(cola.gameObject.activeSelf);
            var chips = Put("Chips", spot).GetComponent<Pickable>();
            Player.Use(chips);
            // Picking up the chips shows the carry state was cleared when the cola was taken.
            Assert.Same(chips, Pickable.current);
        }

        [Fact]
        public void GDrinksACarriedBeer()
        {
            Open();
            var beer = Put("Beer", spot);
            Player.Use(beer.transform);
            Host.Run(0.5f);
            float drunk = Coffee.drunkAmount;
            Player.Press(KeyCode.G);

            // G destroys the beer, empties the hands and adds about 20 to the drunk amount.
            Assert.True(beer == null);
            Assert.Null(Pickable.current);
            Assert.InRange(Coffee.drunkAmount - drunk, 19.9f, 20);
            Assert.True(Steamworks.SteamUserStats.GetAchievement("Get Drunk", out bool achieved) && achieved);
        }

        [Fact]
        public void AClickPutsACarriedDecorationWhereThePlayerLooks()
        {
            Open();
            var plant = Put("Potted Plant", spot).GetComponent<Pickable>();
            Player.Use(plant);
            Player.LookAt(new Vector3(9, 0, 6));
            Host.Run(0.5f);
            Player.Press(KeyCode.Mouse0);
            Host.Run(0.5f);

            Assert.Null(Pickable.current);
            // The plant lands within 0.2 m of the point the player looks at.
            Assert.Equal(new Vector3(9, 0, 6), plant.transform.position, new Vector3Comparer(0.2f));
        }

        [Fact]
        public void APartsBoxInHandPlacesThePartWhereThePlayerClicks()
        {
            Open();
            var box = BoxOf("Shelf", spot);
            box.durability = 70;
            Player.Use(box);
            // Using a part's box starts a building preview. The click places the part and clears
            // the preview.
            Assert.NotNull(BuildingPlacer.Instance.GetCurrentPreview);
            Player.Stand(new Vector3(3, 0, 0));
            Player.LookAt(new Vector3(0, 0, 3));
            Host.Run(0.5f);
            Player.Press(KeyCode.Mouse0);

            Assert.True(box == null);
            Assert.Null(Pickable.current);
            // Single assumes this is the only placed part in the scene. The placed part keeps the
            // box's durability of 70.
            var part = Object.FindObjectsOfType<BuildingPart>().Single(p => p.State == BuildingPart.StateType.PLACED);
            Assert.Equal("Shelf", part.GetGeneralSettings.Name);
            Assert.Equal(new Vector3(0, 0, 3), part.transform.position, new Vector3Comparer(0.2f));
            Assert.Equal(70, part.GetComponent<Durability>().durability);
            Assert.Null(BuildingPlacer.Instance.GetCurrentPreview);
        }

        // A spot on the road to the home: farther than 60 m from the station's delivery spot.
        static readonly Vector3 farOut = new Vector3(55, 0, 30);

        /// <summary>
        /// Holding F for 1.5 s sends a station box, with all 5 units, exactly onto the delivery
        /// spot.
        /// </summary>
        [Fact]
        public void HoldingFSendsABoughtBoxToTheStation()
        {
            Open();
            var box = Bought("Cola", farOut);
            Player.Face(box);
            Player.Hold(KeyCode.F, 1.5f);
            Assert.Equal(World.station.orderSpawnPointReference.position, box.transform.position);
            Assert.Equal(5, box.amount);
        }

        [Fact]
        public void SendingIsRefusedNearTheDestinationOrWhenLetGoEarly()
        {
            Open();
            // Flowers count as house goods, headed home, and farOut lies on the road to the home,
            // so this box stays where it is.
            var house = Bought("Flowers", farOut);
            Player.Face(house);
            Player.Hold(KeyCode.F, 1.5f);
            Assert.Equal(farOut, house.transform.position, new Vector3Comparer(0.1f));

            var station = Bought("Cola", farOut + Vector3.right * 2);
            Player.Face(station);
            // Letting go after half a second cancels the send. The extra second shows that nothing
            // completes late.
            Player.Hold(KeyCode.F, 0.5f);
            Host.Run(1);
            Assert.Equal(farOut + Vector3.right * 2, station.transform.position, new Vector3Comparer(0.1f));
        }

        /// <summary>The car the player looks at, or null.</summary>
        static Rigidbody CarInView() => (World.player.currentInteractable as PushCar)?.GetComponent<Rigidbody>();

        [Fact]
        public void HoldingFOnACarPushesItAlongTheView()
        {
            Open();
            // By the road, outside the spawn area, looking north across it at the cars coming in.
            Player.Stand(new Vector3(-50, 0, -23.5f));
            Player.LookAt(new Vector3(-50, 1.2f, -18));
            Assert.True(Host.RunUntil(() => CarInView(), 30));
            var car = CarInView();
            float start = Time.time;
            Host.Hold(KeyCode.F);
            // The push lifts the car, so vertical speed above 1 marks that the push has landed.
            Assert.True(Host.RunUntil(() => car.velocity.y > 1, 3));
            Host.Release(KeyCode.F);

            // After two seconds held: 6 m/s along the view on top of its own speed, and 2 up.
            Assert.InRange(Time.time - start, 2, 2.2f);
            // Six m/s from the push plus the car's own speed gives a z speed of 6 to 6.7.
            Assert.InRange(car.velocity.z, 6, 6.7f);
        }

        [Fact]
        public void ACarParkedAtItsPumpCannotBePushed()
        {
            Open();
            // A car at a pump may still be settling, so the test waits up to 60 seconds for one
            // that is Stable.
            Assert.True(Host.RunUntil(() => World.station.pumps.Any(p => p.currentCar && p.currentCar.Stable()), 60));
            var car = World.station.pumps.First(p => p.currentCar && p.currentCar.Stable()).currentCar;
            Vector3 at = car.transform.position;
            Player.Stand(at + car.transform.forward * 4);
            Player.LookAt(at + Vector3.up);
            Host.Frame();
            // This confirms the player is aimed at that car, so holding F acts on it.
            Assert.Same(car.GetComponent<Rigidbody>(), CarInView());
            Player.Hold(KeyCode.F, 2.5f);
            Assert.Equal(at, car.transform.position, new Vector3Comparer(0.1f));
        }

        // ---- U10 durability and switches ----

        [Fact]
        public void AFireWearsANearbyPartDownUntilItBreaks()
        {
            Open();
            // At 8 durability, the first loss of 5 leaves 3, and the next loss destroys the part
            // within 6 seconds.
            var camera = Place<Durability>("Security Camera", new Vector3(6, 0, 0));
            camera.durability = 8;
            Object.Instantiate(World.prefabs.fire, new Vector3(7, 0, 0), Quaternion.identity);

            Assert.True(Host.RunUntil(() => camera.durability < 8, 6));
            Assert.Equal(3, camera.durability);
            Assert.True(Host.RunUntil(() => camera == null, 6));
        }

        [Fact]
        public void HoldingEWithTheHammerRepairsADamagedPartForTheWornShareOfItsPrice()
        {
            Open();
            Money = 1000;
            var camera = Place<Durability>("Security Camera", new Vector3(6, 0, 0));
            camera.durability = 40;
            var hammer = PickUpTool("Hammer");
            Player.Face(camera, 2);
            // Holding E for 1.5 s with the hammer repairs the part fully. 60 of 100 points are
            // worn, so the cost is 0.6 × 150 = 90, and 1000 falls to 910.
            Player.Hold(KeyCode.E, 1.5f);

            Assert.Equal(100, camera.durability);
            Assert.Equal(1000 - 150 * 0.6f, Money, 2);
            // A repair costs the hammer 1 durability.
            Assert.Equal(99, hammer.durability);
        }

        [Fact]
        public void RepairIsRefusedWithoutTheHammerOrTheMoney()
        {
            Open();
            Money = 1000;
            var camera = Place<Durability>("Security Camera", new Vector3(6, 0, 0));
            camera.durability = 40;
            Player.Face(camera, 2);
            Player.Hold(KeyCode.E, 1.5f);
            // Without a hammer, nothing changes.
            Assert.Equal((40f, 1000f), (camera.durability, Money));

            PickUpTool("Hammer");
            // Fifty is less than the 90 the repair costs, so the repair is refused with nothing
            // spent.
            Money = 50;
            Player.Face(camera, 2);
            Player.Hold(KeyCode.E, 1.5f);
            Assert.Equal((40f, 50f), (camera.durability, Money));
        }

        [Fact]
        public void FWithTheHammerSwitchesAnAirConditionerOffAndOn()
        {
            Open();
            var ac = Place<Disableable>("Air Conditioner", new Vector3(-4, 0, 17));
            Host.Frame();
            // HasNearest reports 1 at the unit's own position while it is on and 0 while it is
            // off.
            Assert.Equal(1, AirConditioner.HasNearest(ac.transform.position));
            var hammer = PickUpTool("Hammer");
            Player.Stand(new Vector3(-4, 0, 15.5f));
            Player.LookAt(Player.Centre(ac));

            Player.Press(KeyCode.F);
            Assert.True(ac.isDisabled);
            Assert.Equal("Disabled", ac.disabledText.text);
            Assert.Equal(0, AirConditioner.HasNearest(ac.transform.position));
            Player.Press(KeyCode.F);
            Assert.False(ac.isDisabled);
            Assert.Equal("", ac.disabledText.text);
            Assert.Equal(1, AirConditioner.HasNearest(ac.transform.position));
            // Each switch costs the hammer 1, so two switches take 100 down to 98.
            Assert.Equal(98, hammer.durability);
        }

        [Fact]
        public void TheSwitchIsRefusedWithoutTheHammerOrOnADamagedPart()
        {
            Open();
            var ac = Place<Disableable>("Air Conditioner", new Vector3(-4, 0, 17));
            Player.Stand(new Vector3(-4, 0, 15.5f));
            Player.LookAt(Player.Centre(ac));
            Player.Press(KeyCode.F);
            Assert.False(ac.isDisabled);

            PickUpTool("Hammer");
            // Half durability blocks the switch even with the hammer in hand.
            ac.GetComponent<Durability>().durability = 50;
            // The player stands and aims again, so F reaches the air conditioner after the pick-up
            // at spot.
            Player.Stand(new Vector3(-4, 0, 15.5f));
            Player.LookAt(Player.Centre(ac));
            Player.Press(KeyCode.F);
            Assert.False(ac.isDisabled);
        }

        /// <summary>
        /// Treats two vectors as equal when they lie within a distance tolerance. Assert.Equal uses
        /// it to compare positions that physics leaves slightly off.
        /// </summary>
        sealed class Vector3Comparer : System.Collections.Generic.IEqualityComparer<Vector3>
        {
            readonly float tolerance;

            public Vector3Comparer(float tolerance) => this.tolerance = tolerance;

            public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) <= tolerance;

            /// <summary>
            /// Tolerance-based equality is not transitive, so no consistent hash exists. A constant
            /// hash makes any hash-based lookup fall back to Equals.
            /// </summary>
            public int GetHashCode(Vector3 v) => 0;
        }
    }
}
