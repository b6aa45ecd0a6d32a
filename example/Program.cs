using System;
using System.IO;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start of the program: plays the engine's part.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Host.dataPath = Path.Combine(Path.GetTempPath(), "GasStation");
            Host.RegisterScene("Menu", MenuScene.Build);
            Host.LoadScene("Menu");
            Host.Run(3);
            foreach (var line in Host.log) Console.WriteLine(line);
            return 0;
        }
    }
}
