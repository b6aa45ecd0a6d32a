namespace Example
{
    public static class Items
    {
        public static void Build(Prefabs p)
        {
        }
    }
}
