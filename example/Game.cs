using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Plays the player's part at the start: registers the two scenes, opens the menu and starts a
    /// new game through its controls, as a player would.
    /// </summary>
    public static class Game
    {
        public static void Register()
        {
            Host.RegisterScene("Menu", MenuScene.Build);
            Host.RegisterScene("Test", GameScene.Build);
        }

        /// <summary>Clicks a button as the pointer does: only an active, interactable one reacts.</summary>
        public static void Click(Button button)
        {
            if (button.isActiveAndEnabled && button.interactable) button.onClick.Invoke();
        }

        /// <summary>The active button with that name.</summary>
        public static Button Button(string name) =>
            Object.FindObjectsOfType<Button>().First(b => b.name == name);

        /// <summary>
        /// Types the save's name, picks the difficulty, clicks New Game, waits for the loading screen's
        /// prompt, presses its key and waits until the game scene has faded in. False when the menu
        /// refused the name.
        /// </summary>
        public static bool NewGame(string saveName, DifficultyManager.Difficulty difficulty)
        {
            Host.Frame();
            var menu = Object.FindObjectOfType<MenuManager>();
            menu.saveNameInputField.text = saveName;
            menu.difficultyDropdown.value = (int)difficulty;
            Click(Button("New Game"));
            return EnterGame();
        }

        /// <summary>Selects nothing new: continues the selected save.</summary>
        public static bool Continue()
        {
            Click(Button("Continue"));
            return EnterGame();
        }

        static bool EnterGame()
        {
            var load = Object.FindObjectOfType<LoadManager>();
            if (!Host.RunUntil(() => load.loadingBar.value >= 1, 10)) return false;
            Host.Press(load.userPromptKey);
            if (!Host.RunUntil(() => SceneManagerActive() == "Test", 5)) return false;
            Host.Run(10);
            return true;
        }

        static string SceneManagerActive() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
    }
}
