using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts from a clear world with its own data folder and the scenes registered, with
    /// the menu open.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "gas-station-tests", Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Host.Reset();
            Group3d.Notifications.Notifications.sent.Clear();
            Host.dataPath = dataPath;
            Game.Register();
            Host.LoadScene("Menu");
        }

        /// <summary>
        /// A new game with the tooltips off (so every tutorial step counts as done), the station
        /// bought and its dispenser unlocked: the station's own loop runs.
        /// </summary>
        protected void OpenStation()
        {
            PlayerPrefs.SetInt("ToolTips", 0);
            Assert.True(Game.NewGame("Test", DifficultyManager.Difficulty.Medium));
            World.station.ownedByPlayer = true;
            World.station.purchaseable = false;
            World.gasPump.OnUnlocked();
        }

        protected static float Money
        {
            get => MoneyUI.instance.targetCount;
            set => MoneyUI.instance.targetCount = value;
        }

        protected static bool Sent(string text) => Group3d.Notifications.Notifications.sent.Any(n => n.text == text);

        /// <summary>Types into the field and leaves it, as the player ends an edit.</summary>
        protected static void Type(TMPro.TMP_InputField field, string text)
        {
            field.text = text;
            field.onEndEdit.Invoke(text);
        }

        public void Dispose()
        {
            Host.Reset();
            try
            {
                Directory.Delete(dataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
