namespace Example
{
    public static class Home
    {
        public static void Build(Prefabs p)
        {
        }
    }
}
