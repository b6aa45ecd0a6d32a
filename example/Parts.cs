namespace Example
{
    public static class Parts
    {
        public static void Build(Prefabs p)
        {
        }
    }
}
