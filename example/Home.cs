using UnityEngine;
using static Example.Build;

namespace Example
{
    public static partial class World
    {
        public static Transform home;
        public static Door homeDoor;
        public static Television homeTv;
        public static CarStatus familyCar;
        public static Mother mother;
        public static Girlfriend girlfriend;
    }

    /// <summary>
    /// The player's home at (48, 0, 20): the house (x 42..54, z 15..25, door at (48, 15)), the
    /// bed that ends the day, where house goods are delivered, where car buyers first come from,
    /// the driveway for the player's cars and the tutorial's points (home reached, left the house).
    /// </summary>
    public static class Home
    {
        public static void Build(Prefabs p)
        {
            var home = World.home = Go("Home", null, 48, 0, 20).transform;
            var house = Go("House", home);
            const float height = 3, t = 0.2f;
            Parts.Body(house, new Vector3(12, height, t), new Vector3(0, 0, 5));
            Parts.Body(house, new Vector3(t, height, 10), new Vector3(-6, 0, 0));
            Parts.Body(house, new Vector3(t, height, 10), new Vector3(6, 0, 0));
            Parts.Body(house, new Vector3(5, height, t), new Vector3(-3.5f, 0, -5));
            Parts.Body(house, new Vector3(5, height, t), new Vector3(3.5f, 0, -5));
            Parts.Body(house, new Vector3(12, t, 10), new Vector3(0, height, 0));

            // The front door, hinged at its left post: shut until the first mails are read.
            var door = Go("Front Door", home, new Vector3(-1, 0, -5));
            door.Add<BoxCollider>(c =>
            {
                c.center = new Vector3(1, 1.1f, 0);
                c.size = new Vector3(2, 2.2f, 0.1f);
            });
            World.homeDoor = door.Add<Door>();

            // The television on the living room's east wall.
            World.homeTv = Parts.Television(Go("Television", home, new Vector3(5.8f, 0, -2), 270));

            var bed = Go("Bed", home, new Vector3(3.5f, 0, 3.5f), 90);
            Parts.Body(bed, new Vector3(1.6f, 0.6f, 2.1f));
            World.bed = bed.Add<Bed>();
            Station.Highlight(TutorialType.Sleep, bed);

            var game = Object.FindObjectOfType<GameManager>();
            // House goods are left about 51 m from the station's delivery spot: a box opens only
            // within 60 m of it.
            game.houseItemPositionReference = Go("Delivery Spot", home, new Vector3(-2, 0.5f, -3.5f)).transform;
            game.houseBuyerSpawnPosition = Go("Buyer Spawn", home, new Vector3(-10, 0, -10)).transform;
            game.carPositionReferences = new[]
            {
                Go("Driveway 1", home, new Vector3(9, 0, -6), 0).transform,
                Go("Driveway 2", home, new Vector3(12, 0, -6), 0).transform
            };

            // The family car on the first driveway, sold in the tutorial; the mother and the
            // girlfriend at home.
            var car = Object.Instantiate(p.playerCars[0], game.carPositionReferences[0].position, game.carPositionReferences[0].rotation);
            car.name = "Family Car";
            car.ownedByPlayer = true;
            car.save = true;
            World.familyCar = car;
            World.mother = People.Mother(home, new Vector3(-3.5f, 0, 3), 180);
            World.girlfriend = People.Girlfriend(home, new Vector3(-3.5f, 0, 0), 90);

            var arrive = Go("Arrival", home);
            Parts.Volume(arrive, new Vector3(0, 1, 0), new Vector3(14, 2, 12));
            arrive.Add<TutorialCompletePoint>().type = TutorialType.GoHome;
            var outside = Go("Front Yard", home);
            Parts.Volume(outside, new Vector3(0, 1, -8), new Vector3(8, 2, 3));
            outside.Add<TutorialCompletePoint>().type = TutorialType.ExitBuilding;
        }
    }
}
