using System;
using System.Globalization;
using System.IO;
using Group3d.Notifications;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start of the program: plays the engine's part. It opens the menu, starts a new game as a
    /// player would, runs it for the simulated seconds given (default 450: three in-game hours of a 60-minute day),
    /// then prints the log, the notifications, and the money, day and reputation.
    /// Arguments: [seconds] [data folder].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 450;
            Host.dataPath = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "GasStation");

            Game.Register();
            Host.LoadScene("Menu");
            if (!Game.NewGame("Station " + DateTime.Now.ToString("yyyyMMdd-HHmmss"), DifficultyManager.Difficulty.Medium))
            {
                Console.WriteLine("The new game did not start.");
                return 1;
            }
            Host.Run(seconds);

            Console.WriteLine("== Log");
            foreach (var line in Host.log) Console.WriteLine(line);
            Console.WriteLine("== Notifications");
            foreach (var n in Notifications.sent) Console.WriteLine(n.type + ": " + n.text);
            Console.WriteLine("== Summary");
            Console.WriteLine("Money: " + MoneyUI.instance.targetCount.ToString("N1", CultureInfo.InvariantCulture));
            Console.WriteLine("Day: " + EnviroSkyMgr.instance.GetCurrentDay() + ", " + EnviroSkyMgr.instance.GetTimeString());
            Console.WriteLine("Reputation: level " + ReputationManager.instance.level + ", " + ReputationManager.instance.exp + " exp");
            Console.WriteLine("Exceptions: " + Host.exceptions.Count);
            return Host.exceptions.Count == 0 ? 0 : 1;
        }
    }
}
