/*
 * Builds the tablet UI: a TabletPanel on a screen canvas, a home panel with one icon button per
 * app, and a hidden panel for each app, then stores those panels in static World fields. Each app
 * panel comes from Panel, which adds a header with a title and a back button wired to
 * World.tabletPanel, and is then filled with row templates, list containers and controls. Icons
 * open their panel by passing its sibling index under the screen to TabletPanel.OpenPanel, so the
 * order in which panels are added to the screen fixes those indices. World.tabletPanel must be set
 * before any Panel call.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Example.Build;
using static Example.Hud;
using static Example.MenuScene;

namespace Example
{
    public static partial class World
    {
        /// <summary>
        /// These fields are filled by TabletApps.Build as each panel is made, so Open and other
        /// code can reach a panel without searching the scene.
        /// </summary>
        public static TabletPanel tabletPanel;
        public static HomePanel homePanel;
        public static OrderPanel orderPanel;
        public static WorkersPanel workersPanel;
        public static FuelPanel fuelPanel;
        public static PricePanel pricePanel;
        public static BankPanel bankPanel;
        public static BillsUI billsPanel;
        public static EmailPanel emailPanel;
        public static RatingPanel ratingPanel;
        public static SecurityPanel securityPanel;
        public static CameraUI cameraPanel;
        /// <summary>
        /// photoCamera is set inside PhotoCamera, and the same camera is stored in
        /// CameraUI.ssCamera.
        /// </summary>
        public static Camera photoCamera;
        public static ImagesUI galleryPanel;
        public static MiningPanel miningPanel;
        public static MinigamesPanel minigamesPanel;
        public static CaseDropPanel casePanel;
        /// <summary>
        /// Both upgrade lists are set by Upgrades, while the Upgrades panel that holds them is not
        /// stored in World.
        /// </summary>
        public static UpgradeUI playerUpgrades, stationUpgrades;
        public static TradeUI tradePanel;
        public static EmergencyPanel emergencyPanel;
    }

    /// <summary>
    /// The tablet (Tab): its screen (TabletPanel) holds the home screen first, with an icon per
    /// app and the unread dots, then one panel per app, each with its list-row prefabs and its
    /// buttons wired to their handlers. It starts shown so that its Start hides it.
    /// </summary>
    public static class TabletApps
    {
        public static Tablet Build()
        {
            var tablet = Ui<Tablet>("Tablet", null);
            var screen = Ui<Canvas>("Screen", tablet.transform);
            // tp is stored in World.tabletPanel before any app panel is built, because Panel wires
            // each back button to World.tabletPanel, and a later assignment would pass Wire a null
            // target.
            var tp = World.tabletPanel = screen.gameObject.Add<TabletPanel>();
            var s = screen.transform;

            // Home is created before any app panel, so the apps follow it among the screen's
            // children in list order.
            var home = World.homePanel = Ui<HomePanel>("Home", s);
            // The clock text lives on the home screen but belongs to TabletPanel.
            tp.timeAndDateText = Text("Time", home.transform);
            var icons = Ui<RectTransform>("Apps", home.transform);

            // Each entry pairs the icon label, the panel and the tutorial types its icon points
            // at. The collection initializer runs the builders in this order, so the panels'
            // sibling indices follow the list, and Upgrades has no World field because its two
            // lists are stored inside Upgrades.
            var apps = new List<(string, Component, TutorialType[])>
            {
                ("Shop", World.orderPanel = Shop(s), new[] { TutorialType.OrderCashRegister, TutorialType.OrderGasPump, TutorialType.OrderCloset, TutorialType.OrderShelf, TutorialType.OrderCola }),
                ("Workers", World.workersPanel = Workers(s), new[] { TutorialType.HirePumper }),
                ("Fuel", World.fuelPanel = Fuel(s), new[] { TutorialType.OrderFuel }),
                ("Prices", World.pricePanel = Prices(s), null),
                ("Bank", World.bankPanel = Bank(s), null),
                ("Bills", World.billsPanel = Bills(s), null),
                ("Mail", World.emailPanel = Mail(s), new[] { TutorialType.OpenEmails }),
                ("Ratings", World.ratingPanel = Ratings(s), null),
                ("Security", World.securityPanel = Security(s), null),
                ("Camera", World.cameraPanel = PhotoCamera(s), null),
                ("Gallery", World.galleryPanel = Gallery("Gallery", s), null),
                ("Crypto", World.miningPanel = Mining(s), null),
                ("Minigames", World.minigamesPanel = Minigames(s), null),
                ("Upgrades", Upgrades(s), null),
                ("Trade", World.tradePanel = Trade(s), new[] { TutorialType.SellCar }),
                ("Emergency", World.emergencyPanel = Emergency(s), null),
            };
            // Home is index 0, so Shop's icon passes 1, Workers 2 and Fuel 3, with each later app
            // counting up the same way.
            foreach (var (name, panel, tutorials) in apps)
            {
                var icon = Button(name, icons);
                // The index is read once, when the icon is built, so reordering the screen's
                // children afterwards would make icons open the wrong panel.
                Wire(icon.onClick, tp, nameof(TabletPanel.OpenPanel), panel.transform.GetSiblingIndex());
                // Only Mail and Ratings get an Unread image, matched by exact label text, so these
                // checks depend on those strings.
                if (name == "Mail") tp.unreadMailImage = Ui<Image>("Unread", icon.transform);
                if (name == "Ratings") tp.unreadRatingImage = Ui<Image>("Unread", icon.transform);
                // Apps with a null tutorial array get no TabletTutorialFeedback, while the others
                // get one whose arrow is a child of the icon and whose list holds every type in
                // the entry.
                if (tutorials == null) continue;
                var f = icon.gameObject.Add<TabletTutorialFeedback>();
                f.visualTarget = Go("Tutorial Arrow", icon.transform);
                f.tutorialType.AddRange(tutorials);
            }
            return tablet;
        }

        /// <summary>Opens the tablet on a panel, as the Tab key and its home icon do.</summary>
        public static void Open(Component panel)
        {
            // The tablet object is activated before OpenPanel runs, and the same sibling-index
            // scheme as the icons is used.
            World.tablet.gameObject.SetActive(true);
            World.tabletPanel.OpenPanel(panel.transform.GetSiblingIndex());
        }

        // A tablet panel, hidden: its header (child 0) has the title and the back button.
        static T Panel<T>(Transform screen, string name) where T : Component
        {
            var panel = Ui<T>(name, screen);
            var header = Ui<RectTransform>("Header", panel.transform);
            Text("Title", header).text = name;
            // The back button targets World.tabletPanel, so that field must be set before Panel
            // runs.
            Wire(Button("Back", header).onClick, World.tabletPanel, nameof(TabletPanel.Back));
            // Every panel, Upgrades included, is returned inactive, so after Build the home screen
            // is the only panel left active.
            panel.gameObject.SetActive(false);
            return panel;
        }

        /// <summary>
        /// List is one named RectTransform container, used alike for rows, lists and sub-panels.
        /// </summary>
        static Transform List(string name, Transform parent) => Ui<RectTransform>(name, parent);

        // The shop: category toggles, search, product rows, the cart, order, Zonama Extra.
        static OrderPanel Shop(Transform screen)
        {
            var o = Panel<OrderPanel>(screen, "Shop");
            var t = o.transform;

            var product = Row("Product");
            product.nameText = Text("Name", product.transform);
            product.descriptionText = Text("Price", product.transform);
            product.secondDescriptionText = Text("Event", product.transform);
            product.image = Ui<Image>("Icon", product.transform);
            // The amount slider spans 1 to 10, and its Value child starts at 1 to match the
            // minimum.
            product.slider = Slider("Amount", product.transform, 1, 10);
            Text("Value", product.slider.transform).text = "1";
            Wire(Button("Add", product.transform).onClick, product, nameof(UIContent.OnClick));
            Feedback(product);
            o.uiObject = product.gameObject;

            // Cart rows carry only a name, an icon and a Remove button routed to OnClick.
            var item = Row("Cart Item");
            item.nameText = Text("Name", item.transform);
            item.image = Ui<Image>("Icon", item.transform);
            Wire(Button("Remove", item.transform).onClick, item, nameof(UIContent.OnClick));
            o.shoppingCartUiObject = item.gameObject;

            // The category toggles act as a group: turning one on turns the others off.
            var categories = new[] { "All", "Station", "Market", "Toilet", "House", "Others" };
            var toggles = new Toggle[categories.Length];
            var bar = List("Categories", t);
            for (int i = 0; i < categories.Length; i++)
            {
                toggles[i] = Toggle(categories[i], bar);
                // The category strings also serve as OrderPanel method names, so, unlike nameof,
                // they are not checked when compiling.
                Wire(toggles[i].onValueChanged, o, categories[i]);
            }
            // Six toggles give 6 × 5 = 30 extra listeners, each passing false to
            // SetIsOnWithoutNotify on another toggle, which unchecks that toggle without firing
            // its own handlers, so the listeners set off no chain.
            for (int i = 0; i < toggles.Length; i++)
                for (int j = 0; j < toggles.Length; j++)
                    if (i != j) Wire(toggles[i].onValueChanged, toggles[j], nameof(UnityEngine.UI.Toggle.SetIsOnWithoutNotify), false);
            o.allToggle = toggles[0];
            // All starts on, set without notify so that no handler runs while the panel is being
            // built.
            o.allToggle.SetIsOnWithoutNotify(true);
            // Search runs on every change to the text, not only when editing ends.
            Wire(Input("Search", t).onValueChanged, o, nameof(OrderPanel.Search));

            o.content = List("Products", t);
            o.shoppingCartContent = List("Cart", t);
            o.basketCostText = Text("Basket", t);
            o.shippingCostText = Text("Shipping", t);
            o.priceText = Text("Total", t);
            o.activeOrdersText = Text("Active Orders", t);
            var order = Button("Order", t);
            Wire(order.onClick, o, nameof(OrderPanel.OnOrder));
            // The order button's tutorial arrow is held by the panel itself rather than by a
            // TabletTutorialFeedback.
            o.orderButtonVisualFeedback = Go("Tutorial Arrow", order.transform);

            var extra = Ui<ZonamaExtraUI>("Zonama Extra", t);
            var buy = Button("Buy Zonama Extra", extra.transform);
            Wire(buy.onClick, o, nameof(OrderPanel.BuyZonamaExtra));
            var cancel = Button("Cancel Zonama Extra", extra.transform);
            Wire(cancel.onClick, o, nameof(OrderPanel.CancelZonamaExtra));
            // The buy button is the object to disable once the extra is owned and the cancel
            // button is the one to enable, so the two are meant to swap.
            extra.disableWhenHaveZonamaExtra = buy.gameObject;
            extra.enableWhenZonamaExtra = cancel.gameObject;
            return o;
        }

        // Workers: the staff (rename, fire, details with task toggles) and the hire list.
        static WorkersPanel Workers(Transform screen)
        {
            var w = Panel<WorkersPanel>(screen, "Workers");
            var t = w.transform;

            var worker = Row("Worker");
            worker.nameText = Text("Name", worker.transform);
            worker.inputField = Input("Rename", worker.transform);
            worker.secondNameText = Text("Type", worker.transform);
            worker.descriptionText = Text("Role", worker.transform);
            worker.secondDescriptionText = Text("Payment", worker.transform);
            worker.image = Ui<Image>("Icon", worker.transform);
            Stars(worker);
            // Fire is routed to OnClick and Details to OnSecondClick on the same UIContent.
            Wire(Button("Fire", worker.transform).onClick, worker, nameof(UIContent.OnClick));
            Wire(Button("Details", worker.transform).onClick, worker, nameof(UIContent.OnSecondClick));
            w.uiObject = worker.gameObject;

            var hire = Row("Hireable Worker");
            hire.nameText = Text("Name", hire.transform);
            hire.descriptionText = Text("Payment", hire.transform);
            hire.secondDescriptionText = Text("Type", hire.transform);
            hire.image = Ui<Image>("Icon", hire.transform);
            Stars(hire);
            Wire(Button("Hire", hire.transform).onClick, hire, nameof(UIContent.OnClick));
            Feedback(hire);
            w.uiObjectForHire = hire.gameObject;

            w.maxWorkerCountText = Text("Worker Count", t);
            w.content = List("Workers", t);
            w.noWorkerText = Text("No Worker", t).gameObject;
            w.browsePanel = List("Browse", t).gameObject;
            var browse = w.browsePanel.transform;
            w.contentForHire = List("Hireable", browse);
            w.noHireableWorkerText = Text("No Hireable Worker", browse).gameObject;
            Wire(Button("Refresh List", browse).onClick, w, nameof(WorkersPanel.OnRefreshHireList));
            Close(w.browsePanel);
            // The browse sub-panel holds the hire list and its refresh button. It is given to
            // Close, then hidden, and the Browse button shows it again through SetActive(true).
            w.browsePanel.SetActive(false);
            Wire(Button("Browse", t).onClick, w.browsePanel, "SetActive", true);

            // The details panel keeps its own template for task toggle rows and its own list, and
            // starts hidden like the browse panel.
            var details = Ui<DetailedWorkerPanel>("Worker Details", t);
            var toggle = Row("Task");
            toggle.nameText = Text("Name", toggle.transform);
            toggle.toggle = Toggle("Toggle", toggle.transform);
            details.uiObjectForToggle = toggle.gameObject;
            details.contentForToggle = List("Tasks", details.transform);
            details.workerImage = Ui<Image>("Icon", details.transform);
            details.workerNameText = Text("Name", details.transform);
            details.workerTypeText = Text("Type", details.transform);
            Close(details.gameObject);
            details.gameObject.SetActive(false);
            return w;
        }

        // Fuel: the amount to order and its price, the station open toggle, the reputation level.
        static FuelPanel Fuel(Transform screen)
        {
            var f = Panel<FuelPanel>(screen, "Fuel");
            var t = f.transform;
            // The fuel slider spans 0 to 1000, and its Value child is left empty, unlike the
            // shop's, which starts at 1.
            f.fuelSlider = Slider("Fuel", t, 0, 1000);
            Text("Value", f.fuelSlider.transform);
            f.priceText = Text("Price", t);
            f.eventText = Text("Event", t);
            Wire(Button("Order Fuel", t).onClick, f, nameof(FuelPanel.OnOrder));
            f.stationOpenToggle = Toggle("Station Open", t);
            // stationOpenText is the toggle's Label child, found with includeInactive true,
            // because Toggle creates that label without returning it.
            f.stationOpenText = f.stationOpenToggle.GetComponentInChildren<TextMeshProUGUI>(true);
            Wire(f.stationOpenToggle.onValueChanged, f, nameof(FuelPanel.StationOpenClose));
            f.reputationLevelText = Text("Reputation", t);
            return f;
        }

        // Prices: a multiplier slider per price.
        static PricePanel Prices(Transform screen)
        {
            var p = Panel<PricePanel>(screen, "Prices");
            var row = Row("Price");
            row.nameText = Text("Name", row.transform);
            row.descriptionText = Text("Multiplier", row.transform);
            // Each price row's multiplier slider spans 0.5 to 2.
            row.slider = Slider("Multiplier", row.transform, 0.5f, 2);
            p.uiObject = row.gameObject;
            p.content = List("Prices", p.transform);
            return p;
        }

        // The bank: a row per loan, apply or close early.
        static BankPanel Bank(Transform screen)
        {
            var b = Panel<BankPanel>(screen, "Bank");
            var row = Row("Loan");
            var t = row.transform;
            row.nameText = Text("Bank", t);
            row.secondNameText = Text("Action", t);
            row.image = Ui<Image>("Icon", t);
            row.secondImage = Ui<Image>("Logo", t);
            row.descriptionText = Text("Daily Payment", t);
            row.secondDescriptionText = Text("Amount", t);
            row.thirdDescriptionText = Text("Interest", t);
            row.fourthDescriptionText = Text("Days", t);
            // Apply is the loan row's only button and goes to OnClick.
            Wire(Button("Apply", t).onClick, row, nameof(UIContent.OnClick));
            b.uiObject = row.gameObject;
            b.content = List("Loans", b.transform);
            return b;
        }

        static BillsUI Bills(Transform screen)
        {
            var b = Panel<BillsUI>(screen, "Bills");
            var row = Row("Bill");
            row.nameText = Text("Type", row.transform);
            row.descriptionText = Text("Amount", row.transform);
            row.secondDescriptionText = Text("Date", row.transform);
            // Pay is the bill row's only action.
            Wire(Button("Pay", row.transform).onClick, row, nameof(UIContent.OnClick));
            b.uiObject = row.gameObject;
            b.content = List("Bills", b.transform);
            return b;
        }

        // Mail: rows with the unread dot and a delete tick, the reading panel, delete the ticked.
        static EmailPanel Mail(Transform screen)
        {
            var m = Panel<EmailPanel>(screen, "Mail");
            var t = m.transform;
            var row = Row("Mail");
            row.nameText = Text("From", row.transform);
            row.descriptionText = Text("Date", row.transform);
            row.image = Ui<Image>("Unread", row.transform);
            // The Unread image starts disabled, and the delete tick is a Toggle whose changes go
            // to OnValueChanged, separate from the row click routed to OnClick.
            row.image.enabled = false;
            Wire(row.gameObject.Add<Button>().onClick, row, nameof(UIContent.OnClick));
            row.toggle = Toggle("Delete", row.transform);
            Wire(row.toggle.onValueChanged, row, nameof(UIContent.OnValueChanged));
            m.uiObject = row.gameObject;
            m.content = List("Mails", t);
            // Delete Selected is a panel-level button, not part of any row.
            Wire(Button("Delete Selected", t).onClick, m, nameof(EmailPanel.RemoveMails));
            m.readingPanelObject = List("Reading", t).gameObject;
            m.fromText = Text("From", m.readingPanelObject.transform);
            m.messageText = Text("Message", m.readingPanelObject.transform);
            Close(m.readingPanelObject);
            return m;
        }

        // Ratings: newest first; viewers' ratings have a delete button.
        static RatingPanel Ratings(Transform screen)
        {
            var r = Panel<RatingPanel>(screen, "Ratings");
            var row = Row("Rating");
            row.nameText = Text("From", row.transform);
            row.descriptionText = Text("Message", row.transform);
            row.secondNameText = Text("Stars", row.transform);
            var delete = Button("Delete", row.transform);
            Wire(delete.onClick, row, nameof(UIContent.OnClick));
            // targetObject is the delete button itself.
            row.targetObject = delete.gameObject;
            r.uiObject = row.gameObject;
            r.content = List("Ratings", r.transform);
            return r;
        }

        // Security cameras: child 1 holds the thumbnails (a RawImage button each), the live view.
        static SecurityPanel Security(Transform screen)
        {
            var sp = Panel<SecurityPanel>(screen, "Security");
            var t = sp.transform;
            var grid = List("Cameras", t);
            // There are six fixed slots, named Camera 1 to Camera 6 from i + 1. Each is a RawImage
            // with a Button and a Loading child, and none of their clicks are wired here.
            for (int i = 0; i < 6; i++)
            {
                var slot = Ui<RawImage>("Camera " + (i + 1), grid);
                slot.gameObject.Add<Button>();
                Ui<Image>("Loading", slot.transform);
            }
            sp.playCameraPanel = List("Live View", t).gameObject;
            sp.playRawImage = Ui<RawImage>("View", sp.playCameraPanel.transform);
            Wire(Button("Close", sp.playCameraPanel.transform).onClick, sp, nameof(SecurityPanel.Deactivate));
            // The live view starts hidden, and its Close button calls Deactivate.
            sp.playCameraPanel.SetActive(false);
            sp.noCameraInfoObject = Text("No Camera", t).gameObject;
            return sp;
        }

        // The photo camera: live view of its own camera, Space or the button takes a photo.
        static CameraUI PhotoCamera(Transform screen)
        {
            var c = Panel<CameraUI>(screen, "Camera");
            c.rawImage = Ui<RawImage>("View", c.transform);
            // The photo camera gets a null parent argument, so it sits outside the tablet, and it
            // starts disabled.
            c.ssCamera = World.photoCamera = Go("Photo Camera", null, 0, 1.6f, -15).Add<Camera>(cam => cam.enabled = false);
            Wire(Button("Shoot", c.transform).onClick, c, nameof(CameraUI.Save));
            return c;
        }

        /// <summary>The photos: click to preview (or to pick, for a listing), second click deletes.</summary>
        static ImagesUI Gallery(string name, Transform parent)
        {
            // The name picks the shape: Gallery gets a full tablet panel with a header that starts
            // hidden, while any other name gets a bare component, which is how Trade reuses this
            // method for its Pick Image list.
            var g = name == "Gallery" ? Panel<ImagesUI>(parent, name) : Ui<ImagesUI>(name, parent);
            var row = Row("Photo");
            row.rawImage = Ui<RawImage>("Photo", row.transform);
            Wire(row.gameObject.Add<Button>().onClick, row, nameof(UIContent.OnClick));
            Wire(Button("Delete", row.transform).onClick, row, nameof(UIContent.OnSecondClick));
            g.uiObject = row.gameObject;
            g.content = List("Photos", g.transform);
            g.noImageTextObject = Text("No Photo", g.transform).gameObject;
            g.previewImage = Ui<RawImage>("Preview", g.transform);
            Close(g.previewImage.gameObject);
            // The preview is given to Close first and then hidden.
            g.previewImage.gameObject.SetActive(false);
            return g;
        }

        // Crypto: the coin to mine, and a row per coin to buy (click) and sell (second click).
        static MiningPanel Mining(Transform screen)
        {
            var m = Panel<MiningPanel>(screen, "Crypto");
            var row = Row("Coin");
            row.nameText = Text("Name", row.transform);
            row.descriptionText = Text("Value", row.transform);
            row.secondDescriptionText = Text("Amount", row.transform);
            Wire(Button("Buy", row.transform).onClick, row, nameof(UIContent.OnClick));
            Wire(Button("Sell", row.transform).onClick, row, nameof(UIContent.OnSecondClick));
            m.uiObject = row.gameObject;
            m.content = List("Coins", m.transform);
            m.miningDropdown = Dropdown("Mine", m.transform);
            return m;
        }

        static MinigamesPanel Minigames(Transform screen)
        {
            var m = Panel<MinigamesPanel>(screen, "Minigames");
            // The case panel is a child of the minigames panel, not of the screen, so it takes no
            // app sibling index. It is listed in m.panels and shown by the Cases button.
            var cases = World.casePanel = Cases(m.transform);
            m.panels = new[] { cases.transform };
            Wire(Button("Cases", m.transform).onClick, cases.gameObject, "SetActive", true);
            return m;
        }

        // The cases: pick a tier, open (the reel scrolls under the arrow), sell the prize.
        static CaseDropPanel Cases(Transform parent)
        {
            var c = Ui<CaseDropPanel>("Cases", parent);
            var t = c.transform;
            // Sell prices rise from 10 to 1500 as chances fall from 40 to 3.
            c.cases = new[]
            {
                Prize("Sticker", 10, new Color(0.6f, 0.6f, 0.6f), 40),
                Prize("Keychain", 30, new Color(0.3f, 0.5f, 1f), 25),
                Prize("Cap", 60, new Color(0.6f, 0.3f, 1f), 15),
                Prize("Jacket", 120, new Color(1f, 0.3f, 0.8f), 10),
                Prize("Gold Watch", 400, new Color(1f, 0.2f, 0.2f), 6),
                Prize("Diamond", 1500, new Color(1f, 0.8f, 0.1f), 3),
            };
            var row = Row("Case Item");
            row.nameText = Text("Name", row.transform);
            row.image = Ui<Image>("Icon", row.transform);
            row.secondImage = Ui<Image>("Color", row.transform);
            c.uiObject = row.gameObject;

            var reel = List("Reel", t);
            var scroll = reel.gameObject.Add<CaseScroll>();
            c.content = List("Items", reel);
            c.arrow = List("Arrow", t);
            for (int i = 0; i < 3; i++)
                Wire(Button("Tier " + (i + 1), t).onClick, c, nameof(CaseDropPanel.SelectEnterPrice), i);
            var open = Button("Open", t);
            // Open goes to CaseScroll.Scroll on the reel, not to the panel.
            Wire(open.onClick, scroll, nameof(CaseScroll.Scroll));
            // openText is the Open button's label, fetched the same way as the station toggle's.
            c.openText = open.GetComponentInChildren<TextMeshProUGUI>(true);
            c.chanceText = Text("Chance", t);

            c.winPanel = List("Prize", t).gameObject;
            c.nameText = Text("Name", c.winPanel.transform);
            c.priceText = Text("Price", c.winPanel.transform);
            c.iconImage = Ui<Image>("Icon", c.winPanel.transform);
            c.colorImage = Ui<Image>("Color", c.winPanel.transform);
            Wire(Button("Sell", c.winPanel.transform).onClick, c, nameof(CaseDropPanel.OnSell));
            // Both the prize panel and the whole case panel start hidden.
            c.winPanel.SetActive(false);
            c.gameObject.SetActive(false);
            return c;
        }

        static CaseDropPanel.Case Prize(string name, int price, Color color, int chance) =>
            new CaseDropPanel.Case { name = name, sellPrice = price, color = color, icon = new Sprite { name = name }, chance = chance };

        // Upgrades: the player's and the station's lists side by side.
        static RectTransform Upgrades(Transform screen)
        {
            var u = Panel<RectTransform>(screen, "Upgrades");
            // Each UpgradeType gets its own UpgradeUI list under the one panel.
            World.playerUpgrades = UpgradeList("Player Upgrades", u, UpgradeType.Player);
            World.stationUpgrades = UpgradeList("Station Upgrades", u, UpgradeType.Station);
            return u;
        }

        static UpgradeUI UpgradeList(string name, Transform parent, UpgradeType type)
        {
            var list = Ui<UpgradeUI>(name, parent);
            list.upgradeType = type;
            list.uiObject = UpgradeRow();
            list.content = List("Upgrades", list.transform);
            return list;
        }

        /// <summary>
        /// Each call builds a new row, so the player and station lists get separate templates.
        /// </summary>
        public static GameObject UpgradeRow()
        {
            var row = Row("Upgrade");
            row.nameText = Text("Name", row.transform);
            row.secondNameText = Text("Level", row.transform);
            row.descriptionText = Text("Price", row.transform);
            row.image = Ui<Image>("Background", row.transform);
            Wire(Button("Upgrade", row.transform).onClick, row, nameof(UIContent.OnClick));
            return row.gameObject;
        }

        // Trade: cars and antiques to buy (marked on the minimap) and yours to list for sale.
        static TradeUI Trade(Transform screen)
        {
            var tr = Panel<TradeUI>(screen, "Trade");
            var t = tr.transform;
            // One CarRow method builds both templates, and only the owned-car row, where mine is
            // true, adds a status text, a background image and an Edit button routed to
            // OnSecondClick.
            tr.uiObjectForBuy = CarRow("Car For Sale", false);
            tr.uiObjectForSell = CarRow("My Car", true);
            tr.uiObjectForAntiqueBuy = AntiqueRow("Antique For Sale");
            tr.uiObjectForAntiqueSell = AntiqueRow("My Antique");
            tr.buyContent = List("Cars For Sale", t);
            tr.sellContent = List("My Cars", t);
            tr.antiqueBuyContent = List("Antiques For Sale", t);
            tr.antiqueSellContent = List("My Antiques", t);

            var d = tr.vehicleDetailUI = Ui<VehicleDetailUI>("Vehicle Detail", t);
            var dt = d.transform;
            d.mainRawImage = Ui<RawImage>("Photo", dt);
            // Header, price and details are input fields, so a listing's text is edited in this
            // panel.
            d.headerText = Input("Header", dt);
            d.priceText = Input("Price", dt);
            d.detailsText = Input("Details", dt);
            d.purchasePriceText = Text("Purchase Price", dt);
            Wire(Button("Select Image", dt).onClick, d, nameof(VehicleDetailUI.SelectImage));
            Wire(Button("Post", dt).onClick, d, nameof(VehicleDetailUI.OnPost));
            Close(d.gameObject);
            // The Pick Image gallery is a child of the detail panel. The detail panel is given to
            // Close before the gallery is added, and both start hidden.
            d.imagesUI = Gallery("Pick Image", dt);
            Close(d.imagesUI.gameObject);
            d.imagesUI.gameObject.SetActive(false);
            d.gameObject.SetActive(false);
            return tr;
        }

        static GameObject CarRow(string name, bool mine)
        {
            var row = Row(name);
            var t = row.transform;
            row.nameText = Text("Name", t);
            row.secondNameText = Text("Year", t);
            row.descriptionText = Text("Price", t);
            row.rawImage = Ui<RawImage>("Photo", t);
            Wire(row.gameObject.Add<Button>().onClick, row, nameof(UIContent.OnClick));
            if (mine)
            {
                row.secondDescriptionText = Text("Status", t);
                row.image = Ui<Image>("Background", t);
                Wire(Button("Edit", t).onClick, row, nameof(UIContent.OnSecondClick));
            }
            return row.gameObject;
        }

        static GameObject AntiqueRow(string name)
        {
            var row = Row(name);
            row.nameText = Text("Name", row.transform);
            row.descriptionText = Text("Price", row.transform);
            Wire(row.gameObject.Add<Button>().onClick, row, nameof(UIContent.OnClick));
            return row.gameObject;
        }

        // Emergency: the resets that unstick the game.
        static EmergencyPanel Emergency(Transform screen)
        {
            var e = Panel<EmergencyPanel>(screen, "Emergency");
            // Each of the eight reset buttons is named after its handler, so its label shows that
            // method name.
            foreach (var handler in new[]
            {
                nameof(EmergencyPanel.OnClickToResetMyPosition), nameof(EmergencyPanel.OnClickToResetTraffic),
                nameof(EmergencyPanel.OnClickToResetCustomers), nameof(EmergencyPanel.OnClickToResetWorkers),
                nameof(EmergencyPanel.OnClickToResetCart), nameof(EmergencyPanel.OnClickToResetTools),
                nameof(EmergencyPanel.OnClickToResetRepair), nameof(EmergencyPanel.OnClickToResetMyCars)
            })
                Wire(Button(handler, e.transform).onClick, e, handler);
            return e;
        }
    }
}
