using System.Collections.Generic;
using EPOOutline;
using GleyTrafficSystem;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.Universal;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The vehicles the game spawns: the customer cars a station sends to its pumps (petrol and
    /// electric), the fuel truck and the trash truck. They drive on their own wheel colliders: motor
    /// torque, brake torque and steer angle, which the engine turns into speed and yaw.
    /// </summary>
    public static class Vehicles
    {
        // The stand-in's drive: speed += torque / (mass * mean wheel radius) per second, less 0.3
        // m/s² of rolling loss and the body's drag; yaw rate = speed * tan(steer) / wheelbase.
        const float CarMass = 1200, CarWheelRadius = 0.35f, CarDrag = 0.4f;
        // The tightest turn a customer car makes; a waypoint counts as reached within 3.5 m, so
        // a turn of 3 m radius can always reach the point it turns toward.
        const float CarTurnRadius = 3f;

        public static void Build(Prefabs p)
        {
            // One model each: the game keeps 15 of every petrol model and 20 of every electric
            // one ready in its pools.
            p.stationCars = new[] { Spawnable(CustomerCar("Sedan", StationCar.FuelType.Regular, new Vector3(1.8f, 1.2f, 4.5f), 2.7f), 0) };
            p.electricCars = new[] { Spawnable(CustomerCar("Electric Hatchback", StationCar.FuelType.Electric, new Vector3(1.75f, 1.25f, 4.1f), 2.6f), 0) };
            p.fuelCar = Truck<FuelCar>("Fuel Truck", new Vector3(2.4f, 2.6f, 8f)).gameObject;
            p.trashCar = Truck<TrashCar>("Trash Truck", new Vector3(2.4f, 2.8f, 7.5f)).gameObject;

            // The cars a player can own, one of each model; the gallery restores saved cars from them.
            // They are short: a buyer waits 2 m ahead of the car's centre, so a front under 1.7 m
            // from it leaves him standing clear of the car, where the player can talk to him.
            p.playerCars = new[]
            {
                OwnCar("Family Car", "Volta", "Familia", "2009", 2500, new Vector3(1.75f, 1.3f, 3.2f), 2f),
                OwnCar("Coupe", "Arrow", "GT", "2016", 6000, new Vector3(1.8f, 1.1f, 3.1f), 2f),
                OwnCar("Pickup", "Ridge", "Hauler", "2012", 4000, new Vector3(1.9f, 1.5f, 3.3f), 2.1f),
            };
            Object.FindObjectOfType<GalleryManager>().galleryCars = System.Array.ConvertAll(p.playerCars, c => new GalleryManager.GalleryCar { spawnObject = c });
        }

        static VehicleForSpawn Spawnable(GameObject car, int level) =>
            new VehicleForSpawn { vehicle = car, minimumReputationLevel = level };

        /// <summary>A car's prefab on the Utility layer: its body and box, size being width, body height and length.</summary>
        static GameObject Chassis(string name, Vector3 size)
        {
            var car = Prefab(name);
            car.layer = LayerMask.NameToLayer("Utility");
            car.Add<Rigidbody>(rb =>
            {
                rb.mass = CarMass;
                rb.drag = CarDrag;
                rb.angularDrag = 0.5f;
            });
            car.Add<BoxCollider>(b =>
            {
                b.center = new Vector3(0, 0.3f + size.y / 2, 0);
                b.size = size;
            });
            return car;
        }

        /// <summary>
        /// A car the player can own: bought or sold (F, its for-sale sign behind the windscreen)
        /// and driven (E) on its front-wheel drive; its "FPS" point is the driver's eye for the car
        /// camera's first-person view.
        /// </summary>
        static CarStatus OwnCar(string name, string brand, string model, string year, int price, Vector3 size, float wheelBase)
        {
            var car = Chassis(name, size);
            var t = car.transform;
            float halfW = size.x / 2, halfL = size.z / 2;
            car.Add<VehicleLightsComponent>();
            car.Add<EngineSoundComponent>();
            car.Add<MTAssets.EasyMinimapSystem.MinimapItem>().enabled = false;
            Part("Body", t, new Vector3(0, 0.3f + size.y / 2, 0), Paint(name), Glass(), Trim());

            float axleX = halfW - 0.1f, axleZ = wheelBase / 2;
            var axles = new List<AxleInfo>
            {
                new AxleInfo
                {
                    leftWheel = Wheel("Wheel FL", t, new Vector3(-axleX, CarWheelRadius, axleZ), CarWheelRadius, true, false),
                    rightWheel = Wheel("Wheel FR", t, new Vector3(axleX, CarWheelRadius, axleZ), CarWheelRadius, false, false),
                    motor = true,
                    steering = true
                },
                new AxleInfo
                {
                    leftWheel = Wheel("Wheel RL", t, new Vector3(-axleX, CarWheelRadius, -axleZ), CarWheelRadius, true, false),
                    rightWheel = Wheel("Wheel RR", t, new Vector3(axleX, CarWheelRadius, -axleZ), CarWheelRadius, false, false)
                },
            };
            var sign = Part("For Sale Sign", t, new Vector3(0, size.y, halfL - 1.2f), Paint("For Sale")).gameObject;
            sign.SetActive(false);
            var headlights = Go("Headlights", t, new Vector3(0, 0.8f, halfL));
            headlights.Add<Light>(l => l.type = LightType.Spot);
            headlights.SetActive(false);
            var driver = Part("Driver", t, new Vector3(-0.4f, 0.9f, 0.1f), Paint("Driver")).gameObject;
            driver.SetActive(false);
            Go("FPS", t, new Vector3(-0.4f, 1.25f, 0.1f));

            car.Add<PlayerCar>(c =>
            {
                c.axleInfos = axles;
                c.centerOfMass = Go("Center Of Mass", t, 0, 0.45f, 0.1f).transform;
                c.maxMotorTorque = 900;
                c.maxSteeringAngle = 35;
                c.topSpeed = 120;
                c.brakeTorque = 3000;
                c.driverVisual = driver;
                c.lightObject = headlights;
                c.brakeAudio = Go("Brake Audio", t).Add<AudioSource>(a => a.clip = new AudioClip { name = "Brake" });
                c.skidAudio = Go("Skid Audio", t).Add<AudioSource>(a => a.clip = new AudioClip { name = "Skid" });
            });
            return car.Add<CarStatus>(c =>
            {
                c.carName = name;
                c.brand = brand;
                c.model = model;
                c.year = year;
                c.price = price;
                c.onSaleVisualObject = sign;
            });
        }

        /// <summary>
        /// A customer car: size is width, body height and length; the front axle steers and drives.
        /// The car's origin is on the ground between the axles, forward is +z, the driver sits on the
        /// left.
        /// </summary>
        static GameObject CustomerCar(string name, StationCar.FuelType fuelType, Vector3 size, float wheelBase)
        {
            var car = Chassis(name, size);
            var t = car.transform;
            float halfW = size.x / 2, halfL = size.z / 2;
            car.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
            car.Add<NavMeshObstacle>(o =>
            {
                o.center = new Vector3(0, 0.8f, 0);
                o.size = new Vector3(size.x + 0.3f, 1.6f, size.z + 0.3f);
                o.carving = true;
            });
            car.Add<AudioSource>(a =>
            {
                a.clip = new AudioClip { name = fuelType == StationCar.FuelType.Electric ? "Electric Hum" : "Engine Idle" };
                a.loop = true;
                a.volume = 0;
            });
            car.Add<VehicleLightsComponent>();
            var outline = car.Add<Outlinable>(o => o.enabled = false);
            car.Add<Dirtyness>(d => d.random = true);
            // Held F pushes a car that is stuck on its way (a parked one is kinematic).
            car.Add<PushCar>();

            var body = Part("Body", t, new Vector3(0, 0.3f + size.y / 2, 0), Paint(name), Glass(), Trim());
            foreach (var (part, at) in new[]
            {
                ("Hood", new Vector3(0, size.y + 0.35f, halfL - 0.7f)),
                ("Roof", new Vector3(0, size.y + 0.65f, -0.3f)),
                ("Trunk", new Vector3(0, size.y + 0.3f, -halfL + 0.4f)),
            })
            {
                Go("Dirt " + part, t, at).Add<DecalProjector>(d => d.fadeFactor = 0);
            }

            // The wheels: each collider holds its tyre as its first child, and the tyre can be
            // repaired (screws, camera point) and inflated.
            float axleX = halfW - 0.1f, axleZ = wheelBase / 2;
            var fl = Wheel("Wheel FL", t, new Vector3(-axleX, CarWheelRadius, axleZ), CarWheelRadius, true);
            var fr = Wheel("Wheel FR", t, new Vector3(axleX, CarWheelRadius, axleZ), CarWheelRadius, false);
            var rl = Wheel("Wheel RL", t, new Vector3(-axleX, CarWheelRadius, -axleZ), CarWheelRadius, true);
            var rr = Wheel("Wheel RR", t, new Vector3(axleX, CarWheelRadius, -axleZ), CarWheelRadius, false);

            // The front triggers see what is ahead: the long one far from a target, the short one
            // near it. They start above knee height, so litter on the ground does not stop a car.
            var frontTrigger = Trigger("Front Trigger", t, new Vector3(0, 1, halfL + 1.8f), new Vector3(size.x - 0.2f, 1, 3.6f));
            var frontTriggerSmall = Trigger("Front Trigger Small", t, new Vector3(0, 1, halfL + 0.6f), new Vector3(size.x - 0.4f, 1, 1.2f));

            // The driver's door, seat and steering wheel (the car finds it by name).
            var door = Part("Door", t, new Vector3(-halfW, 0.8f, 0.4f), Paint(name)).gameObject;
            var seat = Go("Driver Seat", t, new Vector3(-0.4f, 0, 0.1f)).transform;
            var wheel = Go("Steering Wheel", t, new Vector3(-0.4f, 1.05f, 0.6f));
            var leftHand = Go("Left Hand IK", wheel.transform, -0.17f, 0, 0).transform;
            var rightHand = Go("Right Hand IK", wheel.transform, 0.17f, 0, 0).transform;

            // The filler cap is on the left behind the door; the pump hose goes to whichever inlet
            // is nearer the dispenser.
            var gasCap = Go("Gas Cap", t, new Vector3(-halfW, 0.95f, -halfL + 1.1f));
            var inletLeft = Go("Fuel Inlet L", t, new Vector3(-halfW - 0.05f, 0.95f, -halfL + 1.1f)).transform;
            var inletRight = Go("Fuel Inlet R", t, new Vector3(halfW + 0.05f, 0.95f, -halfL + 1.1f)).transform;

            // Where people stand: the customer steps out beside the door and leans on the car there
            // (facing out) while it fills; the pump attendant works at the filler cap.
            var exit = Go("Exit Position", t, new Vector3(-halfW - 0.3f, 0, 0), -90).transform;
            var enter = Go("Enter Position", t, new Vector3(-halfW - 0.3f, 0, 0.1f), 90).transform;
            var lean = Go("Lean Position", t, new Vector3(-halfW - 0.35f, 0, -0.2f), -90).transform;
            var pumpPosition = Go("Pump Position", t, new Vector3(-halfW - 0.7f, 0, -halfL + 1.1f), 90).transform;

            var lights = Go("Lights", t);
            Go("Headlights", lights.transform, new Vector3(0, 0.8f, halfL)).Add<Light>(l => l.type = LightType.Spot);

            car.Add<StationCar>(c =>
            {
                c.axleInfos = new List<AxleInfo>
                {
                    new AxleInfo { leftWheel = fl, rightWheel = fr, motor = true, steering = true },
                    new AxleInfo { leftWheel = rl, rightWheel = rr },
                };
                c.centerOfMass = Go("Center Of Mass", t, 0, 0.45f, 0.1f).transform;
                c.maxMotorTorque = 600;
                c.slowMotorTorque = 300;
                c.brakeTorque = 1000;
                c.maxSteeringAngle = (float)System.Math.Atan(wheelBase / CarTurnRadius) * Mathf.Rad2Deg;
                c.fuelType = fuelType;
                c.frontTrigger = frontTrigger;
                c.frontTriggerSmall = frontTriggerSmall;
                c.ropePositionTransforms = new[] { inletLeft, inletRight };
                c.steeringWheelTransform = wheel.transform;
                c.steeringWheel = wheel.transform;
                c.steeringWheelLeftIK = leftHand;
                c.steeringWheelRightIK = rightHand;
                c.exitPositionTransform = exit;
                c.enterPositionTransform = enter;
                c.leanPositionTransform = lean;
                c.sitPositionTransform = seat;
                c.pumpPosition = pumpPosition;
                c.bodyOutline = outline;
                c.door = door.transform;
                c.gasCap = gasCap.transform;
                c.gasCapOpenedEuler = new Vector3(0, -80, 0);
                c.colorTargets = new[] { new StationCar.ColorTarget { meshRenderers = new[] { body }, index = 0 } };
            });
            return car;
        }

        static WheelCollider Wheel(string name, Transform parent, Vector3 position, float radius, bool left, bool tyreService = true)
        {
            var collider = Go(name, parent, position).Add<WheelCollider>(w =>
            {
                w.radius = radius;
                w.mass = 20;
                w.suspensionDistance = 0.2f;
            });
            var tyre = Part("Tyre", collider.transform, Vector3.zero, Rubber()).gameObject;
            if (!tyreService) return collider;

            // The tyre the player unscrews and refits (its wheel nuts poke out of the wheel's outer
            // face and are hit on the Rope layer) and pumps up with the inflator.
            float side = left ? -1 : 1;
            tyre.Add<SphereCollider>(s => s.radius = radius);
            tyre.Add<Outlinable>();
            var screws = new List<Repairable.Screw>();
            foreach (var (y, z) in new[] { (0.08f, 0f), (-0.04f, 0.07f), (-0.04f, -0.07f) })
            {
                var nut = Go("Wheel Nut", tyre.transform, new Vector3(side * 0.12f, y, z));
                nut.transform.localRotation = Quaternion.Euler(0, 0, -side * 90);
                nut.layer = LayerMask.NameToLayer("Rope");
                nut.Add<SphereCollider>(s => s.radius = 0.03f);
                nut.Add<MeshRenderer>(r => r.sharedMaterial = Trim());
                screws.Add(new Repairable.Screw { transform = nut.transform });
            }
            var camera = Go("Repair Camera", tyre.transform, new Vector3(side * 1.1f, 0.4f, 0)).transform;
            tyre.Add<Repairable>(r =>
            {
                r.screws = screws.ToArray();
                r.cameraPositionReference = camera;
            });
            tyre.Add<Inflatable>();
            return collider;
        }

        /// <summary>
        /// A service truck driving the station's truck path: three axles, the front one steering,
        /// all of them driven, so it still pulls away with the fixed torque the game gives a
        /// leaving truck.
        /// </summary>
        static T Truck<T>(string name, Vector3 size) where T : Car
        {
            var truck = Prefab(name);
            truck.layer = LayerMask.NameToLayer("Utility");
            var t = truck.transform;
            float halfW = size.x / 2, halfL = size.z / 2, radius = 0.45f;
            truck.Add<Rigidbody>(rb =>
            {
                rb.mass = 1800;
                rb.drag = 0.25f;
                rb.angularDrag = 0.5f;
            });
            truck.Add<BoxCollider>(b =>
            {
                b.center = new Vector3(0, 0.4f + size.y / 2, 0);
                b.size = size;
            });
            truck.Add<NavMeshObstacle>(o =>
            {
                o.center = new Vector3(0, 1.2f, 0);
                o.size = new Vector3(size.x + 0.3f, 2.4f, size.z + 0.3f);
                o.carving = true;
            });
            truck.Add<AudioSource>(a =>
            {
                a.clip = new AudioClip { name = "Truck Engine" };
                a.loop = true;
            });
            truck.Add<VehicleLightsComponent>();
            truck.Add<Outlinable>(o => o.enabled = false);
            Part("Cab", t, new Vector3(0, 1.5f, halfL - 1), Paint(name), Glass());
            Part(typeof(T) == typeof(FuelCar) ? "Tank" : "Container", t, new Vector3(0, 1.6f, -1), Paint(name));

            float axleX = halfW - 0.2f, front = halfL - 1.4f;
            var axles = new List<AxleInfo>();
            foreach (float z in new[] { front, -halfL + 2.6f, -halfL + 1.3f })
            {
                axles.Add(new AxleInfo
                {
                    leftWheel = Wheel("Wheel L", t, new Vector3(-axleX, radius, z), radius, true, false),
                    rightWheel = Wheel("Wheel R", t, new Vector3(axleX, radius, z), radius, false, false),
                    motor = true,
                    steering = z == front,
                });
            }
            var frontTrigger = Trigger("Front Trigger", t, new Vector3(0, 1.2f, halfL + 2), new Vector3(size.x - 0.2f, 1.2f, 4));
            var frontTriggerSmall = Trigger("Front Trigger Small", t, new Vector3(0, 1.2f, halfL + 0.7f), new Vector3(size.x - 0.4f, 1.2f, 1.4f));
            var lights = Go("Lights", t);
            Go("Headlights", lights.transform, new Vector3(0, 1, halfL)).Add<Light>(l => l.type = LightType.Spot);

            // Where a worker stands to empty the truck: beside the tank valve, or behind the
            // container.
            var workerSpot = typeof(T) == typeof(FuelCar)
                ? Go("Worker Position", t, new Vector3(-halfW - 0.8f, 0, -1), 90)
                : Go("Worker Position", t, new Vector3(0, 0, -halfL - 1), 0);

            return truck.Add<T>(c =>
            {
                c.axleInfos = axles;
                c.centerOfMass = Go("Center Of Mass", t, 0, 0.6f, 0).transform;
                c.frontTrigger = frontTrigger;
                c.frontTriggerSmall = frontTriggerSmall;
                c.maxMotorTorque = 400;
                c.maxSteeringAngle = (float)System.Math.Atan((front + halfL - 1.3f) / 3.8f) * Mathf.Rad2Deg;
                c.brakeTorque = 1500;
                if (c is FuelCar f) f.navmeshPosition = workerSpot.transform;
                if (c is TrashCar tc) tc.navmeshPosition = workerSpot.transform;
            });
        }

        static Collider Trigger(string name, Transform parent, Vector3 center, Vector3 size)
        {
            var go = Go(name, parent);
            go.layer = LayerMask.NameToLayer("Ignore Raycast");
            return go.Add<BoxCollider>(b =>
            {
                b.isTrigger = true;
                b.center = center;
                b.size = size;
            });
        }

        static MeshRenderer Part(string name, Transform parent, Vector3 position, params Material[] materials) =>
            Go(name, parent, position).Add<MeshRenderer>(r => r.sharedMaterials = materials);

        static Material Paint(string name) => new Material(new Shader()) { name = name + " Paint" };
        static Material Glass() => new Material(new Shader()) { name = "Glass" };
        static Material Trim() => new Material(new Shader()) { name = "Chrome" };
        static Material Rubber() => new Material(new Shader()) { name = "Rubber" };
    }
}
