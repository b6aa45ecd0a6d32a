namespace Example
{
    public static class Data
    {
        public static void Build(Prefabs p)
        {
        }
    }
}
