using System;

namespace Example
{
    /// <summary>
    /// The start of the program: plays the engine's part. The game's scenes are registered here once
    /// the whole of src builds.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("The game's scenes are not built yet.");
            return 0;
        }
    }
}
