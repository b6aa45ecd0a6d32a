using System.Collections.Generic;
using EPOOutline;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The people the game spawns: station customers (with or without a car), the police, the
    /// thief, the courier, the workers the workers panel hires and the buyers that come for listed
    /// cars and antiques. Each walks with its navigation agent (speed, stopping distance) and plays
    /// its animator; the collider on the NPC layer is what the player looks at and cars stop for.
    /// </summary>
    public static class People
    {
        public static void Build(Prefabs p)
        {
            p.customers = new[]
            {
                Customer("Customer Man", 1.8f, p),
                Customer("Customer Woman", 1.68f, p),
            };
            p.police = Police();
            p.thief = Thief();
            p.cargoMan = CargoMan();
            p.hireableWorkers = new[]
            {
                Hireable(WorkerType.Pump, "Sam", 60),
                Hireable(WorkerType.Market, "Maya", 70),
                Hireable(WorkerType.Wash, "Leo", 65),
                Hireable(WorkerType.Repair, "Nina", 80),
                Hireable(WorkerType.Clean, "Omar", 50),
                Hireable(WorkerType.Manager, "Iris", 120),
            };
            p.buyers = new[] { Buyer("Buyer Man", 1.82f), Buyer("Buyer Woman", 1.7f) };
            Object.FindObjectOfType<BuyerManager>().buyers = p.buyers;
        }

        // The people's animator controller: seated in a car is tagged "Sit".
        static readonly RuntimeAnimatorController Controller = new RuntimeAnimatorController
        {
            tags = { new RuntimeAnimatorController.StateTag { state = "Sitting", tag = "Sit" } }
        };

        /// <summary>
        /// A person: capsule collider on the NPC layer with a kinematic body (so trigger areas such
        /// as smell and heat notice it), a navigation agent, footsteps, and the animated model with
        /// its mesh. The animator sits on the root for the people whose scripts read it there.
        /// </summary>
        static GameObject Person(string name, float height, float speed, bool animatorOnRoot, out Animator animator)
        {
            var go = Prefab(name);
            animator = Figure(go, animatorOnRoot ? go : Go("Model", go.transform), name, height);
            go.Add<Rigidbody>(rb =>
            {
                rb.isKinematic = true;
                rb.useGravity = false;
            });
            go.Add<NavMeshAgent>(a =>
            {
                a.speed = speed;
                a.angularSpeed = 360;
                a.acceleration = 8;
                a.radius = 0.3f;
                a.height = height;
                a.stoppingDistance = 0.2f;
            });
            go.Add<AgentFootstep>();
            return go;
        }

        /// <summary>
        /// A person's figure: the capsule on the NPC layer, the animator and the skinned mesh on the
        /// model (the root or its "Model" child).
        /// </summary>
        static Animator Figure(GameObject go, GameObject model, string name, float height)
        {
            go.layer = LayerMask.NameToLayer("NPC");
            go.Add<CapsuleCollider>(c =>
            {
                c.center = new Vector3(0, height / 2, 0);
                c.height = height;
                c.radius = 0.3f;
            });
            var animator = model.Add<Animator>();
            animator.runtimeAnimatorController = Controller;
            var mesh = Go("Body Mesh", model.transform);
            mesh.layer = go.layer;
            mesh.Add<SkinnedMeshRenderer>(r =>
            {
                r.sharedMesh = new Mesh { name = name };
                r.sharedMaterial = new Material(new Shader()) { name = name + " Skin" };
            });
            return animator;
        }

        /// <summary>
        /// The floating tag above a head: a world-space canvas turned to the camera, with the name
        /// on its own panel (hidden unless a chat viewer plays the person).
        /// </summary>
        static TextMeshProUGUI NameTag(Transform person, float height)
        {
            var canvas = Ui<Canvas>("Tag Canvas", person);
            canvas.transform.localPosition = new Vector3(0, height + 0.35f, 0);
            canvas.transform.localScale = Vector3.one * 0.01f;
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.gameObject.Add<LookAtToCamera>();
            return MenuScene.Text("Name", Ui<RectTransform>("Name Tag", canvas.transform));
        }

        /// <summary>A plain object with its look: a renderer with its own material.</summary>
        static GameObject Visual(string name, Transform parent, Vector3 position, bool active = true)
        {
            var go = Go(name, parent, position);
            go.Add<MeshRenderer>(r => r.sharedMaterial = new Material(new Shader()) { name = name });
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// A station customer: drives in seated in a car or walks in, shops, queues and pays, then
        /// leaves carrying the paper bag (held by both hands through the bag's hand points).
        /// </summary>
        static GameObject Customer(string name, float height, Prefabs p)
        {
            var go = Person(name, height, 1.9f, false, out var animator);
            var model = animator.gameObject;
            model.Add<HandIK>();
            model.Add<LookAt>();

            var bag = Visual("Paper Bag", go.transform, new Vector3(0, 0.8f, 0.35f));
            Go("Left Hand IK", bag.transform, -0.15f, 0.2f, 0);
            Go("Right Hand IK", bag.transform, 0.15f, 0.2f, 0);
            var cigarette = Visual("Cigarette", model.transform, new Vector3(0.25f, height * 0.78f, 0.15f), false);

            // One of these is left off at random for each visit.
            var extras = new List<GameObject>();
            foreach (var (extra, at) in new[]
            {
                ("Cap", new Vector3(0, height, 0)),
                ("Glasses", new Vector3(0, height - 0.12f, 0.1f)),
                ("Backpack", new Vector3(0, height * 0.7f, -0.2f)),
            })
            {
                extras.Add(Visual(extra, model.transform, at));
            }

            // The name tag, and above it the line a chat viewer comments with.
            var nameText = NameTag(go.transform, height);
            var comment = MenuScene.Text("Comment", nameText.transform.parent.parent);
            comment.transform.localPosition = new Vector3(0, 40, 0);
            go.Add<StationCustomer>(c =>
            {
                c.nameText = nameText;
                c.commentText = comment;
                c.cigaretteVisual = cigarette;
                c.randomDisableObject = extras.ToArray();
                c.spawnableTrashes = p.trash;
                c.enterSound = new AudioClip { name = name + " Hello" };
                c.goodMorningSound = new AudioClip { name = name + " Good Morning" };
                c.waitingSound = new AudioClip { name = name + " Sigh" };
                c.heySound = new AudioClip { name = name + " Hey" };
                c.afterPaySound = new AudioClip { name = name + " Thanks" };
                c.lookGrocerySound = new AudioClip { name = name + " Hmm" };
            });
            return go;
        }

        /// <summary>
        /// The bones a bat hit knocks loose: kinematic bodies that fall once the person goes limp.
        /// </summary>
        static Ragdollable Ragdoll(GameObject person, Animator animator, float height)
        {
            var bones = new List<Rigidbody>();
            foreach (var (bone, y, r) in new[] { ("Hips", height * 0.5f, 0.18f), ("Spine", height * 0.7f, 0.2f), ("Head", height * 0.92f, 0.12f) })
            {
                var b = Go(bone, person.transform, 0, y, 0);
                b.layer = person.layer;
                b.Add<SphereCollider>(s => s.radius = r);
                bones.Add(b.Add<Rigidbody>(rb =>
                {
                    rb.isKinematic = true;
                    rb.mass = 10;
                }));
            }
            return person.Add<Ragdollable>(rd =>
            {
                rd.animator = animator;
                rd.rigidbodies = bones.ToArray();
            });
        }

        /// <summary>The box a person carries, with the icon plate its order's picture goes on.</summary>
        static GameObject CarriedBox(Transform person, bool visible)
        {
            var box = Visual("Box Visual", person, new Vector3(0, 1.05f, 0.4f), visible);
            Visual("SM_CargoBox_Icon", box.transform, new Vector3(0, 0, 0.26f));
            return box;
        }

        static GameObject Police()
        {
            const float height = 1.85f;
            var go = Person("Police Officer", height, 2.2f, true, out var animator);
            Ragdoll(go, animator, height);
            var nameText = NameTag(go.transform, height);
            go.Add<Police>(c => c.nameText = nameText);
            return go;
        }

        static GameObject Thief()
        {
            const float height = 1.75f;
            var go = Person("Thief", height, 3.2f, true, out var animator);
            Ragdoll(go, animator, height);
            var nameText = NameTag(go.transform, height);
            var box = CarriedBox(go.transform, false);
            go.Add<Thief>(c =>
            {
                c.nameText = nameText;
                c.boxVisual = box;
            });
            return go;
        }

        static GameObject CargoMan()
        {
            const float height = 1.8f;
            var go = Person("Courier", height, 1.9f, true, out var animator);
            Ragdoll(go, animator, height);
            var box = CarriedBox(go.transform, true);
            go.Add<CargoMan>(c => c.boxVisual = box);
            return go;
        }

        /// <summary>
        /// A worker the workers panel hires, with the tools their jobs show in hand: the washer's
        /// sponge and hose, the cleaner's broom, mop and plunger.
        /// </summary>
        static HireableWorker Hireable(WorkerType type, string workerName, int dailyPayment)
        {
            const float height = 1.78f;
            var go = Person("Worker " + type, height, 2f, false, out var animator);
            var model = animator.gameObject;
            model.Add<HandIK>();
            model.Add<LookAt>();
            var hand = Go("Right Hand Target", model.transform, 0.3f, 1.1f, 0.4f).transform;

            GameObject Tool(string tool) => Visual(tool, hand, Vector3.zero, false);

            var tools = type == WorkerType.Wash ? new[] { Tool("Sponge"), Tool("Hose") }
                : type == WorkerType.Clean ? new[] { Tool("Broom"), Tool("Mop"), Tool("Plunger") }
                : new GameObject[0];
            var nameText = NameTag(go.transform, height);
            var worker = go.Add<Worker>(w =>
            {
                w.workerName = workerName;
                w.workerType = type;
                w.level = 1;
                w.manualRightHandIk = hand;
                w.nameText = nameText;
                if (tools.Length > 0) w.firstVisualItem = tools[0];
                if (tools.Length > 1) w.secondVisualItem = tools[1];
                if (tools.Length > 2) w.thirdVisualItem = tools[2];
            });
            return new HireableWorker
            {
                worker = worker,
                icon = new Sprite { name = "Worker " + type },
                dailyPayment = dailyPayment,
                available = true,
            };
        }

        /// <summary>
        /// A buyer who walks up to a listed car and makes an offer: accept, bargain (a refused ask
        /// leads to the bargain replies), send them away, or pick a fight.
        /// </summary>
        static Buyer Buyer(string name, float height)
        {
            var go = Person(name, height, 1.9f, false, out var animator);
            animator.gameObject.Add<LookAt>();
            var outline = go.Add<Outlinable>(o => o.enabled = false);
            var dialogue = go.Add<Dialogue>(d => d.npcName = name);
            var buyer = go.Add<Buyer>(b =>
            {
                b.dialogue = dialogue;
                b.bodyOutline = outline;
            });

            var bargain = Option("Let's bargain", dialogue, nameof(global::Dialogue.OpenBargainPanel));
            var leave = Option("Not interested", buyer, nameof(global::Buyer.GoBack));
            dialogue.dialogues = new[]
            {
                new DialogueMain
                {
                    text = "Offer",
                    dialogueEntries = new[]
                    {
                        new DialogueEntry { text = "BuyerGreeting", choices = new DialogueChoice[0] },
                        new DialogueEntry
                        {
                            text = "BuyerOffer",
                            choices = new[]
                            {
                                Option("Accept the offer", dialogue, nameof(global::Dialogue.OnPriceAccepted)),
                                bargain,
                                leave,
                                Option("Get lost", dialogue, nameof(global::Dialogue.OnFight)),
                            },
                        },
                    },
                },
                Branch("BargainBad", "BuyerBargainBad", bargain, leave),
                Branch("BargainAlmostExtraBad", "BuyerBargainAlmostExtraBad", bargain, leave),
                Branch("BargainExtraBad", "BuyerBargainExtraBad", Option("Goodbye", buyer, nameof(global::Buyer.GoBack))),
            };
            return buyer;
        }

        // The people who keep to one place in the scene: sellers, traders, the robot, the
        // bartenders, the mother and the girlfriend.

        /// <summary>
        /// A person standing at a spot: capsule on the NPC layer, the animator on the root (the
        /// traders and bartenders play it there) and the mesh.
        /// </summary>
        static GameObject Resident(string name, float height, Transform parent, Vector3 position, float yaw)
        {
            var go = Go(name, parent, position, yaw);
            Figure(go, go, name, height);
            return go;
        }

        // A choice; one without a handler goes on to the next line, past the last it ends the talk.
        static DialogueChoice Option(string text, Object target = null, string method = null)
        {
            var choice = new DialogueChoice { text = text, onSelectedEvent = new UnityEvent() };
            if (target) Wire(choice.onSelectedEvent, target, method);
            return choice;
        }

        static DialogueMain Branch(string branch, string line, params DialogueChoice[] choices) => new DialogueMain
        {
            text = branch,
            dialogueEntries = new[] { new DialogueEntry { text = line, choices = choices } },
        };

        /// <summary>
        /// A private seller with a car parked beside them or an antique in hand: take it at the
        /// asking price, bargain (a refused offer leads to the bargain replies), or leave.
        /// </summary>
        public static Seller Seller(string name, Transform parent, Vector3 position, float yaw)
        {
            var go = Resident(name, 1.8f, parent, position, yaw);
            var dialogue = go.Add<Dialogue>(d => d.npcName = name);
            var seller = go.Add<Seller>(s =>
            {
                s.dialogue = dialogue;
                s.holdPositionReference = Go("Hold Position", go.transform, 0.4f, 1, 0.3f).transform;
            });
            var bargain = Option("Let's bargain", dialogue, nameof(global::Dialogue.OpenBargainPanel));
            var leave = Option("No thanks");
            dialogue.dialogues = new[]
            {
                Branch("Offer", "SellerOffer", Option("I'll take it", dialogue, nameof(global::Dialogue.OnPriceAccepted)), bargain, leave),
                Branch("BargainBad", "SellerBargainBad", bargain, leave),
                Branch("BargainAlmostExtraBad", "SellerBargainAlmostExtraBad", bargain, leave),
                Branch("BargainExtraBad", "SellerBargainExtraBad", leave),
            };
            return seller;
        }

        /// <summary>A trader at a stall: each purchase puts the goods on the counter.</summary>
        public static Trader Trader(string name, Transform parent, Vector3 position, float yaw, GameObject goods, int price, bool illegal)
        {
            var go = Resident(name, 1.75f, parent, position, yaw);
            return go.Add<Trader>(t =>
            {
                t.objectToSale = goods;
                t.price = price;
                t.isIllegal = illegal;
                t.spawnPointReference = Go("Counter", go.transform, 0, 1, 0.8f).transform;
            });
        }

        /// <summary>
        /// The robot that follows a player near it and buys what they carry (hold F); its offer
        /// shows on the plate above it.
        /// </summary>
        public static RobotNpc Robot(Transform parent, Vector3 position)
        {
            var go = Go("Robot", parent, position);
            go.layer = LayerMask.NameToLayer("NPC");
            go.Add<CapsuleCollider>(c =>
            {
                c.center = new Vector3(0, 0.7f, 0);
                c.height = 1.4f;
                c.radius = 0.35f;
            });
            go.Add<NavMeshAgent>(a =>
            {
                a.speed = 1.5f;
                a.angularSpeed = 360;
                a.radius = 0.35f;
                a.height = 1.4f;
                a.stoppingDistance = 1.5f;
            });
            Visual("Model", go.transform, Vector3.zero).Add<Animator>();
            return go.Add<RobotNpc>(r => r.priceText = Parts.Text("Price", go.transform, new Vector3(0, 1.7f, 0)));
        }

        public static Bartender Bartender(string name, Transform parent, Vector3 position, float yaw, bool coffee, int price)
        {
            var go = Resident(name, 1.8f, parent, position, yaw);
            return go.Add<Bartender>(b =>
            {
                b.isCoffee = coffee;
                b.price = price;
            });
        }

        /// <summary>
        /// The mother: her line follows her mood (normal, bad, sick); pills in hand lift it.
        /// </summary>
        public static Mother Mother(Transform parent, Vector3 position, float yaw)
        {
            var go = Resident("Mother", 1.62f, parent, position, yaw);
            var dialogue = go.Add<Dialogue>(d => d.npcName = "Mother");
            var mother = go.Add<Mother>(m =>
            {
                m.dialogue = dialogue;
                m.animator = go.GetComponent<Animator>();
            });
            var pills = Option("Here are your pills", mother, nameof(global::Mother.OnPillsChoice));
            var bye = Option("Goodbye");
            dialogue.dialogues = new[]
            {
                Branch("Normal", "MotherNormal", pills, bye),
                Branch("Bad", "MotherBad", pills, bye),
                Branch("Sick", "MotherSick", pills, bye),
                Branch("Have Pills", "MotherHavePills"),
                Branch("No Pills", "MotherNoPills", bye),
            };
            return mother;
        }

        /// <summary>The girlfriend: her line follows her love; a gift in hand raises it.</summary>
        public static Girlfriend Girlfriend(Transform parent, Vector3 position, float yaw)
        {
            var go = Resident("Girlfriend", 1.68f, parent, position, yaw);
            var dialogue = go.Add<Dialogue>(d => d.npcName = "Girlfriend");
            var girlfriend = go.Add<Girlfriend>(g =>
            {
                g.dialogue = dialogue;
                g.animator = go.GetComponent<Animator>();
            });
            var gift = Option("I brought you something", girlfriend, nameof(global::Girlfriend.OnGiftChoice));
            var bye = Option("Goodbye");
            dialogue.dialogues = new[]
            {
                Branch("Normal", "GirlfriendNormal", gift, bye),
                Branch("Sex", "GirlfriendInLove", gift, bye),
                Branch("Have Gift", "GirlfriendHaveGift"),
                Branch("No Gift", "GirlfriendNoGift", bye),
            };
            return girlfriend;
        }
    }
}
