/*
 * Builds the whole UI hierarchy in code and publishes the pieces that other code reaches through
 * World's static fields. Hud.Build creates the UIManager root with two canvases: a player canvas
 * for the always-visible HUD, and a game canvas, disabled at first, for the panels. It then fills
 * each canvas through helpers that create a child object, add components, wire button and field
 * events to a named target method with Wire, and hide the panel. Order matters where a later step
 * reads an earlier result: the settings panel takes ui.volume, and the minimap's full-screen map
 * goes on the player canvas. Row, Feedback, Stars, Close and Dropdown are public, so TabletApps
 * builds its rows the same way.
 */
using EasyBuildSystem.Packages.Addons.CircularBuildingMenu;
using MTAssets.EasyMinimapSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using SlimUI.ModernMenu;
using static Example.Build;
using static Example.MenuScene;

namespace Example
{
    public static partial class World
    {
        /// <summary>
        /// Hud.Build sets each of these as it creates the piece, so other code reaches the HUD
        /// without searching the scene; each field stays null until Build has run.
        /// </summary>
        public static MoneyUI moneyUI;
        public static DayTimeUI dayTimeUI;
        public static ReputationStarsUI reputationStars;
        public static CollectableCounter collectableCounter;
        public static StationInfoUI stationInfo;
        public static UISettingsManager settings;
        public static AdminPanel adminPanel;
        /// <summary>
        /// Assigned by Hud's Volume helper. Its profile is the same object stored on
        /// UIManager.volume and handed to the settings panel.
        /// </summary>
        public static Volume volume;
        /// <summary>
        /// The minimap's GameController, created by Hud's Minimap helper on its own scene object.
        /// </summary>
        public static GameController minimap;
        /// <summary>
        /// Set by the bus panel builder: the station's stop and the home's stop that its two
        /// Station entries point at.
        /// </summary>
        public static Transform busStopStation, busStopHome;

        // The equipment inventory's slot buttons (each with its "Locked" child) and the hovered
        // name: PlayerEquipment's selectButton / nameText, wired by the player's builder to
        // OnSelect(index) and OnHover(index); the hands button selects -1.
        public static Button[] inventorySlots;
        public static Button inventoryHandsButton;
        public static TextMeshProUGUI inventoryNameText;
    }

    /// <summary>
    /// The game's UI under "UI" (UIManager): the HUD on the player canvas (interaction texts and
    /// bars, money, day and clock, reputation stars, station badges, tutorial, current event,
    /// minimap, Twitch vote), the panels on the game canvas (dialogue, shelf, signs, poker, bus,
    /// TV, inventory, detailed tutorial, admin), the pause menu with the settings panel, the eye
    /// blink and the car dashboard; beside it the post-processing volume, the minimap controller
    /// and the tablet (TabletApps). The UI camera (UIManager.UICamera) is the player's.
    /// </summary>
    public static class Hud
    {
        /// <summary>
        /// The number of equipment slot buttons: Inventory makes exactly this many, so
        /// World.inventorySlots has this length and its indices run from 0 to 9.
        /// </summary>
        public const int InventorySlots = 10;

        /// <summary>
        /// Builds in a fixed order: the two canvases and the volume come first, because the HUD,
        /// panels, menu and minimap are placed on them or read the volume. The tablet comes last
        /// and is stored both on the UIManager and in World.tablet.
        /// </summary>
        public static void Build(Prefabs p)
        {
            // The root UIManager, reached both as World.ui and through the local ui.
            var ui = World.ui = Ui<UIManager>("UI", null);
            var root = ui.transform;
            ui.playerCanvas = Ui<Canvas>("Player Canvas", root);
            ui.gameCanvas = Ui<Canvas>("Game Canvas", root);
            // The game canvas starts disabled, so none of its panels draw until code enables the
            // canvas, including the dialogue panel that is left active.
            ui.gameCanvas.enabled = false;
            ui.volume = Volume();

            PlayerHud(ui, ui.playerCanvas.transform);
            Panels(ui, ui.gameCanvas.transform);
            Menu(ui, root);
            // The eye blink starts with a fully transparent CanvasGroup and an inactive object, so
            // it neither shows nor blocks anything until code turns it on.
            ui.eyeBlink = Ui<EyeBlink>("Eye Blink", root);
            ui.eyeBlink.canvasGroup = ui.eyeBlink.gameObject.Add<CanvasGroup>(g => g.alpha = 0);
            ui.eyeBlink.gameObject.SetActive(false);

            Minimap(ui);
            Twitch(ui.playerCanvas.transform);
            ui.tablet = World.tablet = TabletApps.Build();
        }

        // The post-processing profile the drunk effect and the settings change.
        static VolumeProfile Volume()
        {
            // A profile made in memory with four overrides. The returned reference and the one on
            // the Volume are the same object, so changes made through UIManager.volume show on the
            // global volume.
            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.name = "Game Volume Profile";
            profile.components.Add(ScriptableObject.CreateInstance<Tonemapping>());
            profile.components.Add(ScriptableObject.CreateInstance<MotionBlur>());
            profile.components.Add(ScriptableObject.CreateInstance<ChromaticAberration>());
            profile.components.Add(ScriptableObject.CreateInstance<Vignette>());
            World.volume = Go("Global Volume").Add<Volume>(v => v.profile = profile);
            return profile;
        }

        static void PlayerHud(UIManager ui, Transform canvas)
        {
            // Groups made with alpha 1 show from the start; those made with alpha 0, such as the
            // drop, throw and look hints, stay invisible until code raises their alpha.
            ui.crosshairCanvasGroup = Group("Crosshair", canvas, 1);
            Ui<Image>("Dot", ui.crosshairCanvasGroup.transform);

            var interaction = Ui<RectTransform>("Interaction", canvas);
            ui.interactText = Text("Interact", interaction);
            ui.secondInteractText = Text("Second Interact", interaction);
            ui.thirdInteractionText = Text("Third Interact", interaction);
            ui.fourthInteractionText = Text("Fourth Interact", interaction);
            // The hold progress bar runs from 0 to 1.
            ui.interactionSlider = Slider("Hold", interaction, 0, 1);
            ui.durabilityText = Text("Durability", interaction);
            ui.pressToDropCanvasGroup = Hint("Press To Drop", canvas, "[G] Drop");
            ui.pressToThrowCanvasGroup = Hint("Press To Throw", canvas, "[Mouse 0] Throw");
            ui.pressToLookCanvasGroup = Hint("Press To Look", canvas, "[Mouse 1] Look");

            var status = Ui<RectTransform>("Status", canvas);
            // The health, food and water bars run from 0 to 100 and start full at 100, as do the
            // stamina and fuel bars below.
            ui.hpSlider = Bar("Health", status, 100);
            ui.foodSlider = Bar("Food", status, 100);
            ui.waterSlider = Bar("Water", status, 100);
            ui.staminaCanvasGroup = Group("Stamina", status, 1);
            ui.staminaSlider = Bar("Bar", ui.staminaCanvasGroup.transform, 100);
            ui.fuelCanvasGroup = Group("Fuel", status, 1);
            ui.fuelSlider = Bar("Bar", ui.fuelCanvasGroup.transform, 100);
            // The smell and station-dirt groups start at alpha 0, so their bars stay hidden until
            // code shows them.
            ui.smellCanvasGroup = Group("Smell", status, 0);
            ui.smellSlider = Bar("Bar", ui.smellCanvasGroup.transform, 100);
            ui.stationDirtyCanvasGroup = Group("Station Dirt", status, 0);
            ui.stationDirtySlider = Bar("Bar", ui.stationDirtyCanvasGroup.transform, 0);
            ui.dirtyText = Text("Text", ui.stationDirtyCanvasGroup.transform);

            ui.tutorialCanvasGroup = Group("Tutorial", canvas, 1);
            ui.tutorialAnimator = ui.tutorialCanvasGroup.gameObject.Add<Animator>();
            ui.tutorialNameText = Text("Name", ui.tutorialCanvasGroup.transform);

            ui.currentEventCanvasGroup = Group("Current Event", canvas, 0);
            ui.currentEventName = Text("Name", ui.currentEventCanvasGroup.transform);

            ui.minimapRendererCanvasGroup = Group("Minimap", canvas, 1);
            Ui<RawImage>("Map", ui.minimapRendererCanvasGroup.transform);

            // The station badges slide between two anchors: hidden away from a station, shown near one.
            ui.stationInfosFirstTargetTransform = Ui<RectTransform>("Station Infos Hidden", canvas);
            // The hidden anchor and the badges both start 200 units up, so the badges begin at the
            // hidden position; the shown anchor keeps whatever position Ui gives it.
            ui.stationInfosFirstTargetTransform.localPosition = new Vector3(0, 200, 0);
            ui.stationInfosSecondTargetTransform = Ui<RectTransform>("Station Infos Shown", canvas);
            var info = World.stationInfo = Ui<StationInfoUI>("Station Infos", canvas);
            ui.stationInfosTransform = info.transform;
            info.transform.localPosition = new Vector3(0, 200, 0);
            (info.pumpInfoObject, info.pumpInfoText) = Badge("Pump", info.transform);
            (info.marketInfoObject, info.marketInfoText) = Badge("Market", info.transform);
            (info.washInfoObject, info.washInfoText) = Badge("Wash", info.transform);
            (info.fuelInfoObject, info.fuelInfoText) = Badge("Fuel", info.transform);

            Money(canvas);

            var day = World.dayTimeUI = Ui<DayTimeUI>("Day Time", canvas);
            day.dayText = Text("Day", day.transform);
            day.timeText = Text("Time", day.transform);

            // Every Image under the stars counts as a star, so the popup sits beside them.
            var stars = World.reputationStars = Ui<ReputationStarsUI>("Reputation", canvas);
            for (int i = 0; i < 6; i++) Ui<Image>("Star " + (i + 1), stars.transform);
            // The star sprites are created in code and carry only their names.
            stars.emptyStarIcon = new Sprite { name = "Empty Star" };
            stars.filledStarIcon = new Sprite { name = "Filled Star" };
            stars.onAddOrRemoveObject = Popup("Reputation Popup", canvas);

            var gems = World.collectableCounter = Ui<CollectableCounter>("Gems", canvas);
            gems.countText = Text("Count", gems.transform);

            // The dashboard is built on the player canvas but left inactive, so none of its texts
            // or needles show at start.
            var dash = ui.vehicleDashboardUI = Ui<VehicleDashboardUI>("Vehicle Dashboard", canvas);
            var d = dash.transform;
            dash.kmhText = Text("KMH", d);
            dash.driftScoreText = Text("Drift Score", d);
            dash.driftMultiplierText = Text("Drift Multiplier", d);
            dash.KMHNeedle = Ui<Image>("KMH Needle", d);
            dash.fuelNeedle = Ui<Image>("Fuel Needle", d);
            dash.fuelWarner = Ui<Image>("Fuel Warner", d);
            dash.gameObject.SetActive(false);

            // The list the upgrades once showed on the HUD; UIManager empties it at start.
            ui.upgradeContent = Ui<RectTransform>("Upgrades", canvas);
            // The row prefab for that list comes from TabletApps.
            ui.upgradeUIObject = TabletApps.UpgradeRow();
        }

        // The money counter: counts toward the target, pops "+amount" on AddMoney.
        static void Money(Transform canvas)
        {
            // The money counter shows "0" at start, and its popup is a hidden child of the
            // counter.
            var money = World.moneyUI = Ui<MoneyUI>("Money", canvas);
            money.gameObject.Add<GraphicRaycaster>();
            money.audioSource = money.gameObject.Add<AudioSource>();
            money.animator = money.gameObject.Add<Animator>();
            money.collectionSound = new AudioClip { name = "Money Collect" };
            money.counter = Text("Counter", money.transform);
            money.counter.text = "0";
            money.onMoneyAddOrRemoveObject = Popup("Popup", money.transform);
        }

        /// <summary>
        /// Builds every panel on the game canvas, then hides the ones whose builders leave them
        /// active. Poker, Inventory and Admin hide themselves, and Dialogue is never hidden here.
        /// </summary>
        static void Panels(UIManager ui, Transform canvas)
        {
            ui.uICircularBuildingMenu = Ui<UICircularBuildingMenu>("Building Menu", canvas);
            ui.dialoguePanelUI = Dialogue(canvas);
            ui.shelfPanel = Shelf(canvas);
            ui.pokerPanel = Poker(canvas);
            ui.busStationPanelObject = Bus(canvas);
            ui.televisionPanelObject = Television(canvas);
            ui.equipmentInventoryPanelObject = Inventory(canvas);

            var sign = ui.signEditPanel = Ui<SignEditPanel>("Sign Edit", canvas);
            // The sign's text field calls OnChanged when editing ends, not on every keystroke.
            Wire(Input("Text", sign.transform).onEndEdit, sign, nameof(SignEditPanel.OnChanged));
            Close(sign.gameObject);

            var stationSign = Ui<StationSignEditPanel>("Station Sign Edit", canvas);
            ui.stationSignEditPanelObject = stationSign.gameObject;
            stationSign.nameInputField = Input("Name", stationSign.transform);
            // The station name field calls SetName when editing ends.
            Wire(stationSign.nameInputField.onEndEdit, stationSign, nameof(StationSignEditPanel.SetName));
            Close(stationSign.gameObject);

            var tutorial = ui.detailedTutorialPanelObject = Ui<RectTransform>("Detailed Tutorial", canvas).gameObject;
            ui.detailedTutorialNameText = Text("Name", tutorial.transform);
            ui.detailedTutorialDescriptionText = Text("Description", tutorial.transform);
            ui.detailedTutorialImage = Ui<Image>("Image", tutorial.transform);
            // The detailed tutorial's close button is named "OK" but hides the panel like any
            // Close button.
            Close(tutorial, "OK");

            ui.sexPanel = Ui<RectTransform>("Sex Panel", canvas).gameObject;
            ui.sexTimeSlider = Slider("Time", ui.sexPanel.transform, 0, 1);
            ui.sexPressureSlider = Slider("Pressure", ui.sexPanel.transform, 0, 1);
            ui.sexPanel.SetActive(false);

            ui.adminPanel = Admin(canvas);
            // Hiding waits until every child exists. Each panel listed here would otherwise stay
            // active, though it still would not draw while the game canvas is off.
            foreach (var panel in new GameObject[] { ui.shelfPanel.gameObject, ui.busStationPanelObject, ui.televisionPanelObject, sign.gameObject, stationSign.gameObject, tutorial })
                panel.SetActive(false);
        }

        // The conversation log; it starts shown so its Start runs and hides it.
        static DialoguePanelUI Dialogue(Transform canvas)
        {
            var panel = Ui<DialoguePanelUI>("Dialogue", canvas);
            panel.scrollRect = Ui<ScrollRect>("Scroll View", panel.transform);
            panel.content = Ui<RectTransform>("Content", panel.scrollRect.transform);
            // The content is read back through a cast because ScrollRect.content takes a
            // RectTransform; the cast holds because Ui made a RectTransform just above.
            panel.scrollRect.content = (RectTransform)panel.content;
            panel.scrollRect.verticalScrollbar = Ui<Scrollbar>("Scrollbar", panel.scrollRect.transform);

            // The choices container is a prefab rather than a child of the panel, with its
            // RectTransform and CanvasGroup added by hand.
            var choices = Prefab("Choices");
            choices.AddComponent<RectTransform>();
            choices.Add<CanvasGroup>();
            panel.choicesUIObject = choices;
            panel.npcDialogueTextUIObject = Line("NPC Line");
            panel.playerDialogueTextUIObject = Line("Player Line");

            // Choice rows are made with reset false, so by Row's rule a used choice does not fire
            // its click again; the same holds for the bargain row below.
            var choice = Row("Choice", false);
            choice.descriptionText = Text("Text", choice.transform);
            Wire(choice.gameObject.Add<Button>().onClick, choice, nameof(UIContent.OnClick));
            panel.choiceUIObject = choice.gameObject;

            var bargain = Row("Bargain", false);
            bargain.gameObject.Add<CanvasGroup>();
            bargain.inputField = Input("Offer", bargain.transform);
            Wire(Button("Offer", bargain.transform).onClick, bargain, nameof(UIContent.OnClick));
            panel.bargainUIObject = bargain.gameObject;
            return panel;
        }

        /// <summary>
        /// NPC and player lines share this layout: a non-resetting row with one text and no button.
        /// </summary>
        static GameObject Line(string name)
        {
            var line = Row(name, false);
            line.descriptionText = Text("Text", line.transform);
            return line.gameObject;
        }

        // A shelf's stock: take from the shelf (row click), add to it (second click), product filter.
        static ShelfPanel Shelf(Transform canvas)
        {
            var panel = Ui<ShelfPanel>("Shelf", canvas);
            var t = panel.transform;
            // Shelf rows keep the default reset, so they can be pressed again: Take calls OnClick
            // and Add calls OnSecondClick.
            var row = Row("Shelf Item");
            row.nameText = Text("Name", row.transform);
            row.descriptionText = Text("On Shelf", row.transform);
            row.secondDescriptionText = Text("In Stock", row.transform);
            row.image = Ui<Image>("Icon", row.transform);
            Wire(Button("Take", row.transform).onClick, row, nameof(UIContent.OnClick));
            Wire(Button("Add", row.transform).onClick, row, nameof(UIContent.OnSecondClick));
            panel.uiObject = row.gameObject;
            panel.content = Ui<RectTransform>("Content", t);
            panel.nothingTextObject = Text("Nothing", t).gameObject;
            panel.storageText = Text("Storage", t);
            panel.itemSelectionDropdown = Dropdown("Product", t);
            panel.cashierCanFillToggle = Toggle("Cashier Can Fill", t);
            // Toggling the checkbox calls OnCashierCanFillChanged.
            Wire(panel.cashierCanFillToggle.onValueChanged, panel, nameof(ShelfPanel.OnCashierCanFillChanged));
            Close(panel.gameObject);
            return panel;
        }

        // The blackjack table: bet, then hit or stay.
        static PokerUIPanel Poker(Transform canvas)
        {
            var panel = Ui<PokerUIPanel>("Poker", canvas);
            panel.gameObject.Add<CanvasGroup>();
            var t = panel.transform;
            panel.betPanel = Ui<RectTransform>("Bet Panel", t).gameObject;
            // Bets run from 1 to 1000. Moving the slider calls OnBetChanged, and the Bet button
            // calls OnBet.
            panel.betSlider = Slider("Bet", panel.betPanel.transform, 1, 1000);
            Text("Value", panel.betSlider.transform);
            Wire(panel.betSlider.onValueChanged, panel, nameof(PokerUIPanel.OnBetChanged));
            Wire(Button("Bet", panel.betPanel.transform).onClick, panel, nameof(PokerUIPanel.OnBet));
            panel.playPanel = Ui<RectTransform>("Play Panel", t).gameObject;
            // The Hit button calls OnCall and Stay calls OnStay.
            Wire(Button("Hit", panel.playPanel.transform).onClick, panel, nameof(PokerUIPanel.OnCall));
            Wire(Button("Stay", panel.playPanel.transform).onClick, panel, nameof(PokerUIPanel.OnStay));
            panel.playerCurrentText = Text("Player", t);
            panel.cashierCurrentText = Text("Dealer", t);
            Wire(Button("Exit", t).onClick, panel, nameof(PokerUIPanel.OnExit));
            panel.gameObject.SetActive(false);
            return panel;
        }

        // The bus stops: the station's by the road, the home's by the house.
        static GameObject Bus(Transform canvas)
        {
            var panel = Ui<BusStationUIPanel>("Bus Station", canvas);
            var stops = Go("Bus Stops").transform;
            // The station's stop sits at (-15, 0, -16) and the home's at (52, 0, 30), with 0 and
            // 45 passed as Go's last argument; both hang under one Bus Stops object.
            World.busStopStation = Go("Station Stop", stops, new Vector3(-15, 0, -16), 0).transform;
            World.busStopHome = Go("Home Stop", stops, new Vector3(52, 0, 30), 45).transform;
            // Station is entry 0 and Home is entry 1 of stations. A single price of 10 is set on
            // the panel rather than per stop.
            panel.stations = new[] { Stop("Station", World.busStopStation), Stop("Home", World.busStopHome) };
            panel.price = 10;

            var row = Row("Bus Stop");
            row.nameText = Text("Name", row.transform);
            row.descriptionText = Text("Price", row.transform);
            row.image = Ui<Image>("Icon", row.transform);
            Wire(row.gameObject.Add<Button>().onClick, row, nameof(UIContent.OnClick));
            // This row carries the tutorial arrow, which code switches on during its step.
            Feedback(row);
            panel.uiObject = row.gameObject;
            panel.content = Ui<RectTransform>("Content", panel.transform);
            Close(panel.gameObject);
            return panel.gameObject;
        }

        /// <summary>
        /// Each stop points at the given transform and gets three sprites created in code and named
        /// after it, such as "Home Stop Hover".
        /// </summary>
        static global::Station Stop(string name, Transform at) => new global::Station
        {
            stationName = name,
            tpPositionReference = at,
            icon = new Sprite { name = name + " Stop" },
            hoverIcon = new Sprite { name = name + " Stop Hover" },
            clickIcon = new Sprite { name = name + " Stop Click" }
        };

        static GameObject Television(Transform canvas)
        {
            var panel = Ui<TelevisionEditPanel>("Television", canvas);
            var t = panel.transform;
            panel.tMP_InputField = Input("Url", t);
            Wire(panel.tMP_InputField.onEndEdit, panel, nameof(TelevisionEditPanel.SetUrl));
            var play = Button("Play", t);
            // The play button's label is found among its children, inactive ones included, so the
            // panel can rewrite it between play and stop.
            panel.playOrStopText = play.GetComponentInChildren<TextMeshProUGUI>(true);
            Wire(play.onClick, panel, nameof(TelevisionEditPanel.OnPlayOrStopClicked));
            panel.volumeSlider = Slider("Volume", t, 0, 1);
            Wire(panel.volumeSlider.onValueChanged, panel, nameof(TelevisionEditPanel.OnVolumeChanged));
            panel.syncToggle = Toggle("Sync", t);
            Wire(panel.syncToggle.onValueChanged, panel, nameof(TelevisionEditPanel.OnSyncChanged));
            Close(panel.gameObject);
            return panel.gameObject;
        }

        // The backpack: a button per equipment slot, locked while empty, and the empty-hands button.
        static GameObject Inventory(Transform canvas)
        {
            var panel = Ui<RectTransform>("Equipment Inventory", canvas);
            // The array is created here, so World.inventorySlots is null until the inventory panel
            // is built.
            World.inventorySlots = new Button[InventorySlots];
            for (int i = 0; i < InventorySlots; i++)
            {
                World.inventorySlots[i] = Button("Slot " + i, panel);
                Ui<Image>("Icon", World.inventorySlots[i].transform);
                Ui<Image>("Locked", World.inventorySlots[i].transform);
            }
            // The hands button and the name text come after the ten slots in the panel.
            World.inventoryHandsButton = Button("Hands", panel);
            World.inventoryNameText = Text("Name", panel);
            panel.gameObject.SetActive(false);
            return panel.gameObject;
        }

        // The debug panel (F1 in debug builds): free flight, hide the UI, set money, flight speed.
        static GameObject Admin(Transform canvas)
        {
            // Each admin control is wired to its AdminPanel method; the speed slider runs from 1
            // to 10.
            var admin = World.adminPanel = Ui<AdminPanel>("Admin Panel", canvas);
            var t = admin.transform;
            Wire(Toggle("Fly", t).onValueChanged, admin, nameof(AdminPanel.OnFly));
            Wire(Toggle("Disable UI", t).onValueChanged, admin, nameof(AdminPanel.OnDisableUI));
            Wire(Input("Money", t).onEndEdit, admin, nameof(AdminPanel.OnMoneyAdd));
            Wire(Slider("Speed", t, 1, 10).onValueChanged, admin, nameof(AdminPanel.OnSpeedChanged));
            admin.gameObject.SetActive(false);
            return admin.gameObject;
        }

        // The pause menu (Esc): resume, save, settings, save and back to the main menu. It starts
        // hidden: GameManager stops time while it is shown.
        static void Menu(UIManager ui, Transform root)
        {
            // The pause menu hangs off the UI root, outside both canvases.
            var menu = ui.menuObject = Ui<RectTransform>("Pause Menu", root).gameObject;
            var t = menu.transform;
            ui.lastSaveText = Text("Last Save", t);
            var tips = menu.Add<TipsAndTricksUI>();
            tips.text = Text("Tip", t);
            // Six fixed tips for TipsAndTricksUI to show in the Tip text.
            tips.tips = new[]
            {
                "Press TAB to open the tablet", "Order goods from the shop on the tablet",
                "Keep the shelves stocked", "Hire workers when your reputation grows",
                "Pay your bills before they pile up", "Sleep in your bed to save the game"
            };

            // The SaveManager must already be in the scene, because both the Save and Main Menu
            // buttons call its Save.
            var save = Object.FindObjectOfType<SaveManager>();
            var scenes = menu.Add<UIMenuManager>();
            Wire(Button("Resume", t).onClick, menu, "SetActive", false);
            Wire(Button("Save", t).onClick, save, nameof(SaveManager.Save));
            var mainMenu = Button("Main Menu", t);
            // The Main Menu click gets two listeners, saving added first and the scene load
            // second, so the game is saved before the "Menu" scene loads.
            Wire(mainMenu.onClick, save, nameof(SaveManager.Save));
            Wire(mainMenu.onClick, scenes, nameof(UIMenuManager.LoadScene), "Menu");

            var settings = World.settings = Settings(t);
            // The settings panel gets the same profile the global volume uses, so its changes show
            // in game.
            settings.volumeProfile = ui.volume;
            Close(settings.gameObject, "Back");
            // The Settings button shows the panel and its Back button hides it; the pause menu
            // stays active beneath it.
            Wire(Button("Settings", t).onClick, settings.gameObject, "SetActive", true);
            menu.SetActive(false);
        }

        // The minimap's controller: the target marker in the world and the full-screen map.
        static void Minimap(UIManager ui)
        {
            // The controller lives on its own scene object. Its marker starts hidden, and the
            // full-screen map is a hidden image on the player canvas.
            var map = World.minimap = Go("Minimap Controller").Add<GameController>();
            map.marker = Go("Minimap Marker").transform;
            map.marker.gameObject.SetActive(false);
            map.fullScreenMapObj = Ui<RawImage>("Full Screen Map", ui.playerCanvas.transform).gameObject;
            map.fullScreenMapObj.SetActive(false);
        }

        // The Twitch vote among three events, on the listener's panel.
        static void Twitch(Transform canvas)
        {
            var irc = Object.FindObjectOfType<ExampleIRCListener>();
            // Without an ExampleIRCListener in the scene, no vote panel is built and the rest of
            // the HUD is unaffected.
            if (!irc) return;
            var panel = irc.eventUIParent = Ui<RectTransform>("Twitch Vote", canvas).gameObject;
            irc.eventTimeText = Text("Time Left", panel.transform);
            irc.eventContent = Ui<RectTransform>("Options", panel.transform);
            var row = Row("Vote Option");
            row.nameText = Text("Event", row.transform);
            row.descriptionText = Text("Number", row.transform);
            // Each vote option shows its count on a slider from 0 to 10.
            row.slider = Slider("Votes", row.transform, 0, 10);
            irc.eventUIObject = row.gameObject;
        }

        // Helpers shared with the tablet.

        /// <summary>A list row prefab holding its UIContent; reset lets its clicks fire again.</summary>
        public static UIContent Row(string name, bool reset = true)
        {
            // Rows are prefabs rather than children, so they sit outside the canvases and callers
            // hand them to panels as templates.
            var row = Prefab(name);
            row.AddComponent<RectTransform>();
            var c = row.Add<UIContent>();
            // Both reset flags take the same value, so a row resets either both clicks or neither.
            c.resetAfter = c.resetAfterSecond = reset;
            return c;
        }

        /// <summary>The tutorial arrow a row shows while its tutorial step runs (switched on by code).</summary>
        public static void Feedback(UIContent row)
        {
            var f = row.gameObject.Add<TabletTutorialFeedback>();
            f.visualTarget = Go("Tutorial Arrow", row.transform);
            f.visualTarget.SetActive(false);
            // Both the arrow and the component start off.
            f.enabled = false;
        }

        /// <summary>The five stars of a worker's level.</summary>
        public static void Stars(UIContent row)
        {
            row.targetObject = Ui<RectTransform>("Stars", row.transform).gameObject;
            // Five images, Star 1 to Star 5, under a Stars child that becomes the row's
            // targetObject.
            for (int i = 0; i < 5; i++) Ui<Image>("Star " + (i + 1), row.targetObject.transform);
        }

        /// <summary>
        /// The button becomes a child of the panel it hides, so it shows and hides along with it.
        /// Its name is "Close" unless another is given.
        /// </summary>
        public static void Close(GameObject panel, string name = "Close") =>
            Wire(Button(name, panel.transform).onClick, panel, "SetActive", false);

        public static TMP_Dropdown Dropdown(string name, Transform parent)
        {
            // The caption is a Label text under the dropdown.
            var d = Ui<TMP_Dropdown>(name, parent);
            d.captionText = Text("Label", d.transform);
            return d;
        }

        /// <summary>
        /// The alpha is set at creation; alpha 0 leaves the group invisible, though its object
        /// stays active.
        /// </summary>
        static CanvasGroup Group(string name, Transform parent, float alpha)
        {
            var g = Ui<CanvasGroup>(name, parent);
            g.alpha = alpha;
            return g;
        }

        /// <summary>
        /// A hint starts invisible at alpha 0 with its key text already filled in.
        /// </summary>
        static CanvasGroup Hint(string name, Transform parent, string text)
        {
            var g = Group(name, parent, 0);
            Text("Text", g.transform).text = text;
            return g;
        }

        /// <summary>
        /// The bar runs from 0 to max and starts full, so Bar("Health", parent, 100) begins at 100.
        /// </summary>
        static Slider Bar(string name, Transform parent, float max)
        {
            var s = Slider(name, parent, 0, max);
            s.value = max;
            return s;
        }

        /// <summary>
        /// Returns the badge image's object and its Text child, so callers can toggle the badge and
        /// set its text separately.
        /// </summary>
        static (GameObject, TextMeshProUGUI) Badge(string name, Transform parent)
        {
            var badge = Ui<Image>(name, parent);
            return (badge.gameObject, Text("Text", badge.transform));
        }

        // A "+amount" popup the code copies and shows for a few seconds.
        static GameObject Popup(string name, Transform parent)
        {
            // The popup holds one Text child and starts inactive.
            var popup = Ui<RectTransform>(name, parent).gameObject;
            Text("Text", popup.transform);
            popup.SetActive(false);
            return popup;
        }
    }
}
