using System;
using System.IO;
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
            Host.dataPath = dataPath;
            Game.Register();
            Host.LoadScene("Menu");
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
