using System.IO;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Difficulty = DifficultyManager.Difficulty;

namespace Tests
{
    public class MenuTests : GameTest
    {
        [Fact]
        public void NewGameOpensTheGameWithThatDifficultyAndSavesUnderThatName()
        {
            Assert.True(Game.NewGame("Alpha", Difficulty.Hard));
            Assert.Equal("Test", SceneManager.GetActiveScene().name);
            Assert.Equal(Difficulty.Hard, DifficultyManager.instance.difficulty);

            Host.Press(KeyCode.Escape);
            Host.Frame();
            Game.Click(Game.Button("Save"));
            Host.Press(KeyCode.Escape);
            Host.Run(1);

            Assert.True(File.Exists(Path.Combine(dataPath, "Saves", "Alpha.es3")));
            Assert.Equal(Difficulty.Hard, ES3.Load("Difficulty", "Saves/Alpha.es3", Difficulty.Medium));
        }
    }
}
