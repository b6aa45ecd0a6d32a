namespace Example
{
    public static class Vehicles
    {
        public static void Build(Prefabs p)
        {
        }
    }
}
