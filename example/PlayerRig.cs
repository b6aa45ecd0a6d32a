namespace Example
{
    public static class PlayerRig
    {
        public static void Build(Prefabs p)
        {
        }
    }
}
