namespace Example
{
    public static class People
    {
        public static void Build(Prefabs p)
        {
        }
    }
}
