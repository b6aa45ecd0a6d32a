using System.Collections.Generic;
using EPOOutline;
using UnityEngine;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    public partial class Prefabs
    {
        /// <summary>
        /// The player's equipment slots in order: slot i holds the tool named toolSlots[i] (its
        /// in-hand model is tools[name], its world item items[name] with Equippable.index = i).
        /// Coffee (6) and beer (7) are the bartender's drinks: in-hand only.
        /// </summary>
        public static readonly string[] toolSlots =
        {
            "Hammer", "Sponge", "Mop", "Plunger", "Hose", "Bat", "Coffee", "Beer", "Fragrance Spray"
        };

        // The orders of the items (the catalog without the building parts) and the groceries the
        // shelves, registers and customers use.
        public List<Order> itemOrders = new List<Order>();
        public List<Shelf.GroceryData> groceries = new List<Shelf.GroceryData>();

        // The foam the sponge leaves, the litter customers drop and the bag a trash bin fills.
        public GameObject foam;
        public GameObject[] trash;
        public GameObject trashBag;
    }

    /// <summary>
    /// The items and props: every orderable item's spawn object with its order (groceries, toilet
    /// supplies, tools, house goods, PC parts, decorations), the tools' in-hand models, and the
    /// props the managers spawn (delivery box, money, fuel can, cigarette, fire, emotes, effects).
    /// </summary>
    public static class Items
    {
        static Material material;

        // Everything the tools' rays may hit: all but the player, the UI and the helper layers.
        static int HitMask => ~LayerMask.GetMask("Ignore Raycast", "UI", "Player", "Node", "Rope");

        public static void Build(Prefabs p)
        {
            material = new Material(new Shader()) { name = "Item" };

            Groceries(p);
            ToiletSupplies(p);
            Tools(p);
            HouseGoods(p);
            Computer(p);
            Decorations(p);

            p.box = CardboardBox();
            p.fuelCan = FuelCan();
            Add(p, "Fuel Can", "Others", 20, p.fuelCan);
            p.money = Money();
            p.cigarette = Cigarette();
            p.fire = Fire();
            p.trash = new[] { Trash("Soda Can", 0.1f), Trash("Paper Cup", 0.12f), Trash("Snack Wrapper", 0.15f) };
            p.trashBag = Trash("Trash Bag", 0.5f);
            p.happyEmote = Emote("Happy Emote");
            p.loveEmote = Emote("Love Emote");
            p.grossEmote = Emote("Gross Emote");
            p.sadEmote = Emote("Sad Emote");
            p.poofEffect = Effect("Poof Effect", 1);
            p.breakEffect = Effect("Break Effect", 1.5f);
            p.hitEffect = Effect("Hit Effect", 0.3f);
        }

        // Groceries: name, order price, sale price, per-shelf cap, drink, sold by vending machines.
        // Drugs are not in the catalog: the night trader sells them.
        static void Groceries(Prefabs p)
        {
            var list = new (string name, float cost, float price, int max, bool drink, bool vend)[]
            {
                ("Cola", 1.2f, 2.5f, 6, true, true), ("Water", 0.6f, 1.5f, 6, true, true), ("Energy Drink", 1.8f, 3.5f, 4, true, true),
                ("Cold Coffee", 1.5f, 3f, 4, true, true), ("Beer", 2f, 4f, 4, true, false), ("Chips", 1.1f, 2.5f, 6, false, true),
                ("Chocolate", 0.9f, 2f, 6, false, true), ("Candy", 0.6f, 1.5f, 8, false, true), ("Sandwich", 2.5f, 5f, 4, false, false),
                ("Cat Food", 1.5f, 3.5f, 4, false, false), ("Drug", 0, 40f, 2, false, false)
            };
            foreach (var g in list)
            {
                var go = Grocery(g.name, g.drink ? new Vector3(0.07f, 0.15f, 0.07f) : new Vector3(0.15f, 0.2f, 0.06f));
                go.GetComponent<Pickable>().canAddToVendingMachine = g.vend;
                p.groceries.Add(new Shelf.GroceryData { groceryName = g.name, price = g.price, maxInShelf = g.max, spawnObject = go, isDrink = g.drink });
                if (g.cost > 0) Add(p, g.name, "Market", g.cost, go, 5, 50);
                else p.items[g.name] = go;
            }
        }

        // Refills for the restroom dispensers; the air freshener comes as the spray can.
        static void ToiletSupplies(Prefabs p)
        {
            Add(p, "Toilet Paper", "Toilet", 2, Item("Toilet Paper", PickableType.ToiletPaper, new Vector3(0.12f, 0.12f, 0.12f)), 5);
            Add(p, "Soap", "Toilet", 3, Item("Soap", PickableType.Soap, new Vector3(0.08f, 0.18f, 0.08f)), 5);
            Add(p, "Paper Towel", "Toilet", 2, Item("Paper Towel", PickableType.PaperTowel, new Vector3(0.2f, 0.1f, 0.12f)), 5);
        }

        // Each tool: the world item (ordered, picked up into its slot) and the in-hand model with
        // the tool's own component, inactive until the slot is selected.
        static void Tools(Prefabs p)
        {
            Add(p, "Hammer", "Others", 25, Equippable("Hammer", new Vector3(0.1f, 0.05f, 0.3f)));
            Hand(p, "Hammer").Add<Hammer>().layerToHit = HitMask;

            Add(p, "Sponge", "Others", 8, Equippable("Sponge", new Vector3(0.15f, 0.06f, 0.1f)));
            var sponge = Hand(p, "Sponge").Add<Sponge>();
            sponge.layerToHit = HitMask;
            sponge.foamObject = p.foam = Effect("Foam", 0.3f);

            Add(p, "Mop", "Others", 15, Equippable("Mop", new Vector3(0.3f, 0.1f, 1.4f)));
            var mop = Hand(p, "Mop");
            mop.Add<CleaningTool>();
            // The mop's head reaches the floor ahead: dirt spots clean while it touches them.
            var head = Go("Head", mop.transform, 0, -1.25f, 1);
            head.Add<Rigidbody>().isKinematic = true;
            head.Add<BoxCollider>(c =>
            {
                c.isTrigger = true;
                c.size = new Vector3(0.6f, 0.6f, 0.6f);
            });

            Add(p, "Plunger", "Others", 10, Equippable("Plunger", new Vector3(0.15f, 0.15f, 0.6f)));
            Hand(p, "Plunger").Add<Plunger>().layerToHit = HitMask;

            Add(p, "Hose", "Others", 40, Equippable("Hose", new Vector3(0.4f, 0.2f, 0.4f)));
            var hose = Hand(p, "Hose");
            hose.Add<AudioSource>().clip = new AudioClip { name = "Hose Water" };
            var h = hose.Add<Hose>();
            h.layerToHit = HitMask;
            h.particle = Particles("Water", hose.transform, new Vector3(0, 0, 0.4f));

            Add(p, "Bat", "Others", 30, Equippable("Bat", new Vector3(0.08f, 0.08f, 0.9f)));
            Hand(p, "Bat").Add<Bat>().layerToHit = HitMask;

            Hand(p, "Coffee").Add<Coffee>();
            Hand(p, "Beer").Add<Coffee>().drunk = true;

            // The workers' refill run looks for a pickable spawn object in the box; the spray can
            // itself is only equipped, so its pickable stays off.
            Add(p, "Fragrance Spray", "Toilet", 8, Equippable("Fragrance Spray", new Vector3(0.07f, 0.2f, 0.07f), true));
            var can = Hand(p, "Fragrance Spray");
            var sc = can.Add<SprayCan>();
            sc.audioSource = can.Add<AudioSource>();
            sc.audioSource.clip = new AudioClip { name = "Spray" };
            sc.particle = Particles("Mist", can.transform, new Vector3(0, 0.1f, 0.1f));
        }

        // Goods delivered home: the mother's pills and gifts for the girlfriend.
        static void HouseGoods(Prefabs p)
        {
            Add(p, "Pills", "House", 15, Item("Pills", PickableType.Pill, new Vector3(0.06f, 0.1f, 0.06f)));
            Add(p, "Flowers", "House", 20, Item("Flowers", PickableType.Gift, new Vector3(0.15f, 0.4f, 0.15f)));
            Add(p, "Teddy Bear", "House", 35, Item("Teddy Bear", PickableType.Gift, new Vector3(0.3f, 0.4f, 0.25f)));
        }

        // The PC: the table holds the computer and checks for its parts nearby; the monitor is
        // where the camera goes when it is used; the manager sits on the office chair.
        static void Computer(Prefabs p)
        {
            var table = Part("Table", ComputerPartType.Table, new Vector3(1.4f, 0.75f, 0.7f), 25);
            var main = table.Add<ComputerPartMain>();
            main.computerPartRequirements = new[]
            {
                new ComputerPartRequirement(ComputerPartType.Monitor) { icon = Icon("Monitor") },
                new ComputerPartRequirement(ComputerPartType.Case) { icon = Icon("Computer Case") },
                new ComputerPartRequirement(ComputerPartType.Keyboard) { icon = Icon("Keyboard") },
                new ComputerPartRequirement(ComputerPartType.Mouse) { icon = Icon("Mouse") },
                new ComputerPartRequirement(ComputerPartType.Chair) { icon = Icon("Office Chair") }
            };
            var list = Ui<Canvas>("Checklist", table.transform);
            list.renderMode = RenderMode.WorldSpace;
            list.transform.localPosition = new Vector3(0, 1.2f, 0);
            main.content = Ui<RectTransform>("Content", list.transform);
            main.uiObject = Row();
            Add(p, "Table", "House", 120, table);

            var monitor = Part("Monitor", ComputerPartType.Monitor, new Vector3(0.6f, 0.4f, 0.15f), 5);
            var mp = monitor.GetComponent<ComputerPart>();
            mp.cameraPositionReference = Go("Camera Position", monitor.transform, 0, 0.25f, -0.6f).transform;
            var desktop = Ui<Canvas>("Desktop", monitor.transform);
            desktop.renderMode = RenderMode.WorldSpace;
            MenuScene.Text("Title", desktop.transform).text = "Desktop";
            mp.canvasObject = desktop.gameObject;
            mp.canvasObject.SetActive(false);
            Add(p, "Monitor", "House", 250, monitor);

            Add(p, "Computer Case", "House", 600, Part("Computer Case", ComputerPartType.Case, new Vector3(0.2f, 0.45f, 0.45f), 8));
            Add(p, "Keyboard", "House", 40, Part("Keyboard", ComputerPartType.Keyboard, new Vector3(0.45f, 0.03f, 0.15f), 1));
            Add(p, "Mouse", "House", 25, Part("Mouse", ComputerPartType.Mouse, new Vector3(0.06f, 0.04f, 0.1f), 0.2f));

            var chair = Part("Office Chair", ComputerPartType.Chair, new Vector3(0.6f, 1.1f, 0.6f), 12);
            chair.GetComponent<ComputerPart>().managerPositionReference = Go("Manager Position", chair.transform, 0, 0.1f, 0).transform;
            Seat(chair, "Office Chair");
            Add(p, "Office Chair", "House", 90, chair);

            var armchair = Item("Armchair", PickableType.Placeable, new Vector3(0.9f, 1f, 0.9f), 20);
            Seat(armchair, "Armchair");
            Add(p, "Armchair", "House", 150, armchair);
        }

        static void Decorations(Prefabs p)
        {
            foreach (var (name, price, size) in new[]
            {
                ("Cat Decoration", 30f, new Vector3(0.2f, 0.3f, 0.2f)), ("Potted Plant", 25f, new Vector3(0.4f, 0.9f, 0.4f)),
                ("Painting", 45f, new Vector3(0.8f, 0.6f, 0.05f)), ("Floor Lamp", 60f, new Vector3(0.35f, 1.6f, 0.35f))
            })
            {
                var go = Item(name, PickableType.Decoration, size, 3);
                go.Add<global::Decoration>();
                Add(p, name, "House", price, go);
            }
        }

        // The delivery box: carried, stocked from, stolen, damaged; Box is added when it is spawned.
        // Building-part boxes stay Buildable; the others are set Placeable where they are made.
        static GameObject CardboardBox()
        {
            var box = Body("Cardboard Box", new Vector3(0.6f, 0.45f, 0.6f), 4);
            box.Add<Pickable>().pickableType = PickableType.Buildable;
            box.Add<Durability>().durability = 100;
            box.Add<Stolenable>();
            box.Add<Outlinable>().enabled = false;
            var icon = Go("SM_CargoBox_Icon", box.transform, 0, 0.451f, 0);
            icon.Add<MeshFilter>().sharedMesh = new Mesh { name = "Box Icon" };
            icon.Add<MeshRenderer>().sharedMaterial = new Material(material) { name = "Box Icon" };
            Go("Lid", box.transform, 0, 0.45f, 0).Add<Animator>();
            return box;
        }

        static GameObject FuelCan()
        {
            var can = Body("Fuel Can", new Vector3(0.3f, 0.4f, 0.15f), 2);
            can.Add<Pickable>().pickableName = "Fuel Can";
            // Bought empty: filled at a station building.
            can.Add<global::FuelCan>().amount = 0;
            return can;
        }

        // The note a paying customer hands over, held at the hand.
        static GameObject Money()
        {
            var money = Prefab("Money");
            money.transform.localPosition = new Vector3(0.25f, 1.1f, 0.35f);
            Model(money.transform, new Vector3(0.15f, 0.01f, 0.07f));
            return money;
        }

        // A dropped cigarette: glowing, smoking, thrown away as trash.
        static GameObject Cigarette()
        {
            var c = Body("Cigarette", new Vector3(0.02f, 0.02f, 0.08f), 0.05f, false);
            c.Add<Pickable>().pickableType = PickableType.Trash;
            c.Add<Outlinable>().enabled = false;
            c.Add<MeshFilter>().sharedMesh = new Mesh { name = "Cigarette" };
            var glow = new Material(material) { name = "Cigarette" };
            glow.EnableKeyword("_EMISSION");
            c.Add<MeshRenderer>().sharedMaterial = glow;
            Particles("Smoke", c.transform, Vector3.zero).Play();
            c.Add<global::Cigarette>();
            return c;
        }

        // A fire: flames, smoke and light; the trigger lets the hose aim at it.
        static GameObject Fire()
        {
            var fire = Prefab("Fire");
            fire.Add<BoxCollider>(c =>
            {
                c.isTrigger = true;
                c.center = new Vector3(0, 1, 0);
                c.size = new Vector3(1.2f, 2, 1.2f);
            });
            fire.Add<global::Fire>().fireAmount = 0.05f;
            Particles("Flames", fire.transform, Vector3.zero).Play();
            Particles("Smoke", fire.transform, Vector3.up).Play();
            var light = Go("Light", fire.transform, 0, 0.5f, 0).Add<Light>();
            light.intensity = 2;
            light.color = new Color(1, 0.5f, 0.1f);
            return fire;
        }

        static GameObject Trash(string name, float size)
        {
            var t = Body(name, Vector3.one * size, 0.1f);
            var pickable = t.Add<Pickable>();
            pickable.pickableType = PickableType.Trash;
            pickable.pickableName = name;
            t.Add<Outlinable>().enabled = false;
            return t;
        }

        static GameObject Emote(string name)
        {
            var e = Prefab(name);
            Model(e.transform, new Vector3(0.4f, 0.4f, 0.01f));
            return e;
        }

        static GameObject Effect(string name, float size)
        {
            var e = Prefab(name);
            e.transform.localScale = Vector3.one * size;
            e.Add<ParticleSystem>().Play();
            return e;
        }

        // A grocery: carried and stocked by name, dragged across the register, drunk if a drink.
        static GameObject Grocery(string name, Vector3 size)
        {
            var go = Item(name, PickableType.Grocery, size, 0.4f);
            go.Add<GroceryObject>().groceryName = name;
            go.Add<Outlinable>().enabled = false;
            return go;
        }

        static GameObject Item(string name, PickableType type, Vector3 size, float mass = 0.5f)
        {
            var go = Body(name, size, mass);
            var pickable = go.Add<Pickable>();
            pickable.pickableType = type;
            pickable.pickableName = name;
            return go;
        }

        // A PC part: placed by hand, found by the table within its reach.
        static GameObject Part(string name, ComputerPartType type, Vector3 size, float mass)
        {
            var go = Item(name, PickableType.Placeable, size, mass);
            var part = go.Add<ComputerPart>();
            part.computerPartType = type;
            part.partName = name;
            return go;
        }

        static void Seat(GameObject go, string saveName)
        {
            var chair = go.Add<Chair>();
            chair.saveName = saveName;
            chair.sitPosition = Go("Sit Position", go.transform, 0, 1.1f, 0).transform;
            chair.sitPositionForWorker = Go("Worker Sit Position", go.transform, 0, 0.1f, 0).transform;
        }

        static GameObject Equippable(string name, Vector3 size, bool pickable = false)
        {
            var go = Body(name, size, 1);
            if (pickable) go.Add<Pickable>(pk => pk.pickableName = name).enabled = false;
            var e = go.Add<global::Equippable>();
            e.itemName = name;
            e.index = System.Array.IndexOf(Prefabs.toolSlots, name);
            go.Add<Outlinable>().enabled = false;
            return go;
        }

        // The in-hand model of a slot: inactive until selected; the tool's animator on it.
        static GameObject Hand(Prefabs p, string name)
        {
            var go = Prefab(name + " (Hand)");
            go.SetActive(false);
            go.Add<Animator>();
            Model(go.transform, new Vector3(0.1f, 0.1f, 0.3f));
            p.tools[name] = go;
            return go;
        }

        // A loose physical object resting on its base: body, box collider and a model.
        static GameObject Body(string name, Vector3 size, float mass, bool model = true)
        {
            var go = Prefab(name);
            go.Add<Rigidbody>().mass = mass;
            go.Add<BoxCollider>(c =>
            {
                c.center = new Vector3(0, size.y / 2, 0);
                c.size = size;
            });
            if (model) Model(go.transform, size);
            return go;
        }

        static GameObject Model(Transform parent, Vector3 size)
        {
            var m = Go("Model", parent, 0, size.y / 2, 0);
            m.Add<MeshFilter>().sharedMesh = new Mesh { name = parent.name, bounds = new Bounds(Vector3.zero, size) };
            m.Add<MeshRenderer>().sharedMaterial = material;
            return m;
        }

        static ParticleSystem Particles(string name, Transform parent, Vector3 position) =>
            Go(name, parent, position).Add<ParticleSystem>();

        // A row of the PC's parts checklist.
        static GameObject Row()
        {
            var row = Prefab("Part Row");
            row.AddComponent<RectTransform>();
            var content = row.Add<UIContent>();
            content.image = Ui<Image>("Icon", row.transform);
            content.nameText = MenuScene.Text("Count", row.transform);
            return row;
        }

        public static Sprite Icon(string name)
        {
            var icon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            icon.name = name;
            return icon;
        }

        static void Add(Prefabs p, string name, string category, float price, GameObject spawnObject, int addAmount = 1, int maxOrderCount = 10)
        {
            p.items[name] = spawnObject;
            p.itemOrders.Add(new Order
            {
                name = name, icon = Icon(name), category = category, price = price,
                spawnObject = spawnObject, maxOrderCount = maxOrderCount, addAmount = addAmount
            });
        }
    }
}
