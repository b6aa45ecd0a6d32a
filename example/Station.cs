namespace Example
{
    public static class Station
    {
        public static void Build(Prefabs p)
        {
        }
    }
}
