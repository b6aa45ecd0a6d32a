namespace Example
{
    public static class Hud
    {
        public static void Build(Prefabs p)
        {
        }
    }
}
