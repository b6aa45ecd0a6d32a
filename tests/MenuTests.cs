/*
 * Tests the main menu's save list, new game, continue, delete, outside links and settings by
 * driving the running game through a simulated host that steps frames and a player that clicks
 * buttons by name. Saves are written straight to ES3 files under Saves/ before the menu scene
 * loads, so the menu finds them when it builds its list. Each test then checks the rows, the info
 * panel, the files on disk, PlayerPrefs or the active scene. The host's frame time is shared
 * state, so a test that changes it puts it back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SlimUI.ModernMenu;
using Xunit;
using Difficulty = DifficultyManager.Difficulty;

namespace Tests
{
    public class MenuTests : GameTest
    {
        /// <summary>A save file as an earlier run left it: its date, money and difficulty.</summary>
        static void WriteSave(string name, DateTime date, float money, Difficulty difficulty)
        {
            // Points ES3's default settings at Saves/<name>.es3 so the three plain Save calls go
            // into that file, and StoreCachedFile writes them to disk for the menu to read. The
            // default path stays on this file afterwards, and the first test relies on that when
            // it adds a screenshot to the last save written.
            ES3Settings.defaultSettings.path = "Saves/" + name + ".es3";
            ES3.Save("LastPlayDate", date);
            ES3.Save("Money", money);
            ES3.Save("Difficulty", difficulty);
            ES3.StoreCachedFile();
        }

        /// <summary>
        /// Loads the menu scene and steps two frames; the callers read the rows and the info panel
        /// right after this, so the list is expected to be built by then.
        /// </summary>
        static void OpenMenu()
        {
            Host.LoadScene("Menu");
            Host.Frame();
            Host.Frame();
        }

        /// <summary>
        /// Rows come back in hierarchy order, which the tests take as the order on screen.
        /// </summary>
        static UIContent[] Rows() => MenuManager.instance.saveSlotContent.GetComponentsInChildren<UIContent>();

        static Button RowButton(UIContent row, string name) => row.transform.Find(name).GetComponent<Button>();

        /// <summary>
        /// Runs two seconds so that any load that had started would show; a disabled loading menu
        /// and "Menu" still active mean the click did nothing.
        /// </summary>
        static void AssertStaysInMenu()
        {
            Host.Run(2);
            Assert.False(LoadManager.instance.loadingMenu.enabled);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void SaveListShowsTheSavesNewestFirstAndSelectsTheNewest()
        {
            // The two dates are two months apart, and the newer save is written second, so its
            // file is the one ES3 still points at.
            WriteSave("Older", new DateTime(2024, 1, 5, 10, 0, 0), 150, Difficulty.Easy);
            WriteSave("Newer", new DateTime(2024, 3, 5, 10, 0, 0), 2500.5f, Difficulty.Hard);
            // Goes into Newer.es3 because WriteSave left the default path there; Older gets no
            // screenshot.
            ES3.Save("Screenshot", new Texture2D(8, 8).EncodeToJPG(25));
            ES3.StoreCachedFile();
            OpenMenu();

            var rows = Rows();
            // Rows are sorted by LastPlayDate, newest first: March before January.
            Assert.Equal(new[] { "Newer", "Older" }, rows.Select(r => r.nameText.text));
            Assert.EndsWith("Difficulty_Hard", rows[0].descriptionText.text);
            Assert.EndsWith("Difficulty_Easy", rows[1].descriptionText.text);
            // Only the newer save has a screenshot, so only its row shows a texture; only the
            // first row's target object is active, which marks it as selected.
            Assert.Equal((true, false), (rows[0].rawImage.texture != null, rows[1].rawImage.texture != null));
            Assert.Equal((true, false), (rows[0].targetObject.activeSelf, rows[1].targetObject.activeSelf));
            var menu = MenuManager.instance;
            // The info panel shows the selected save, and N1 formats 2500.5 with one decimal and
            // the culture's group separator, followed by the green dollar markup.
            Assert.Equal(("Newer", 2500.5f.ToString("N1") + "<color=green>$</color>", "Difficulty_Hard"),
                (menu.infoNameText.text, menu.infoCashText.text, menu.infoDifficultyText.text));
        }

        [Fact]
        public void SaveListMarksABrokenSaveAndLeavesItUnselectable()
        {
            Directory.CreateDirectory(Path.Combine(dataPath, "Saves"));
            // Text that is not valid JSON, so the save cannot be read.
            File.WriteAllText(Path.Combine(dataPath, "Saves", "Damaged.es3"), "{ not json");
            OpenMenu();

            var row = Rows().Single();
            // A broken row shows the prefix and the file name with its extension.
            Assert.Equal("[BROKEN SAVE]Damaged.es3", row.nameText.text);
            Assert.False(row.GetComponent<Button>().interactable);
            Assert.False(MenuManager.instance.saveSelected);
        }

        [Fact]
        public void NewGameOpensTheGameWithThatDifficultyAndSavesUnderThatName()
        {
            // At 61 frames a second the performance check (15 s in) keeps the quality as it is.
            Host.frameTime = 1f / 61;
            // The finally block puts the frame time back even if an assertion inside fails, since
            // later tests depend on 30 frames a second.
            try
            {
                Assert.True(Game.NewGame("Alpha", Difficulty.Hard));
                Host.Run(7);
            }
            finally
            {
                Host.frameTime = 1f / 30;
            }
            // With no QualityLevel key stored, the check left the quality alone.
            Assert.False(PlayerPrefs.HasKey("QualityLevel"));
            Assert.Equal("Test", SceneManager.GetActiveScene().name);
            Assert.Equal(Difficulty.Hard, DifficultyManager.instance.difficulty);

            // Escape opens the pause menu, Save writes the game, and the second Escape plus one
            // second gives the write time to finish.
            Host.Press(KeyCode.Escape);
            Host.Frame();
            Game.Click(Game.Button("Save"));
            Host.Press(KeyCode.Escape);
            Host.Run(1);

            Assert.True(File.Exists(Path.Combine(dataPath, "Saves", "Alpha.es3")));
            // Medium is the fallback, so a missing Difficulty key would fail the comparison with
            // Hard.
            Assert.Equal(Difficulty.Hard, ES3.Load("Difficulty", "Saves/Alpha.es3", Difficulty.Medium));
        }

        [Fact]
        public void NewGameRefusesAnEmptyOrTakenName()
        {
            // A save named Alpha already exists so that the second attempt collides with it.
            WriteSave("Alpha", DateTime.Now, 0, Difficulty.Medium);
            OpenMenu();
            var field = MenuManager.instance.saveNameInputField;

            field.text = "";
            Player.Click("New Game");
            Assert.Equal("Cannot Be Empty", ((TMPro.TextMeshProUGUI)field.placeholder).text);
            field.text = "Alpha";
            Player.Click("New Game");
            // A taken name clears the field and puts the reason in the placeholder, as the empty
            // name did.
            Assert.Equal("Already Have This Save", ((TMPro.TextMeshProUGUI)field.placeholder).text);
            Assert.Equal("", field.text);
            AssertStaysInMenu();
        }

        [Fact]
        public void ContinueRestoresTheChosenSave()
        {
            WriteSave("Older", new DateTime(2024, 1, 5), 150, Difficulty.Easy);
            WriteSave("Newer", new DateTime(2024, 3, 5), 900, Difficulty.Hard);
            OpenMenu();

            // Rows()[1] is Older, because the January save sorts after the March one.
            Game.Click(Rows()[1].GetComponent<Button>());
            Assert.True(Game.Continue());
            Assert.Equal(150, MoneyUI.instance.targetCount);
            Assert.Equal(Difficulty.Easy, DifficultyManager.instance.difficulty);
        }

        [Fact]
        public void ContinueDoesNothingOnceTheLastSaveIsDeleted()
        {
            WriteSave("Only", DateTime.Now, 0, Difficulty.Medium);
            OpenMenu();

            // Of all the Delete buttons, takes the one directly under Canvas rather than one on a
            // save row.
            Game.Click(UnityEngine.Object.FindObjectsOfType<Button>().Single(b => b.name == "Delete" && b.transform.parent.name == "Canvas"));
            Player.Click("Yes");
            Player.Click("Continue");
            AssertStaysInMenu();
        }

        [Fact]
        public void DeletingASaveAsksFirstThenRemovesItsFileAndRow()
        {
            // Keep has the later date, so Drop is the second row.
            WriteSave("Keep", new DateTime(2024, 3, 5), 0, Difficulty.Medium);
            WriteSave("Drop", new DateTime(2024, 1, 5), 0, Difficulty.Medium);
            OpenMenu();
            var panel = MenuManager.instance.saveSlotDeletePanel;

            Game.Click(RowButton(Rows()[1], "Delete"));
            Assert.True(panel.activeSelf);
            // Answering No only closes the panel; the file is still on disk.
            Player.Click("No");
            Assert.False(panel.activeSelf);
            Assert.True(File.Exists(Path.Combine(dataPath, "Saves", "Drop.es3")));

            Game.Click(RowButton(Rows()[1], "Delete"));
            Player.Click("Yes");
            // One frame for the panel and the list to update after Yes.
            Host.Frame();
            Assert.False(panel.activeSelf);
            Assert.False(File.Exists(Path.Combine(dataPath, "Saves", "Drop.es3")));
            Assert.Equal(new[] { "Keep" }, Rows().Select(r => r.nameText.text));
        }

        [Fact]
        public void MenuLinksOpenTheirPagesAndQuitClosesTheGame()
        {
            Host.Frame();
            Player.Click("Discord");
            Player.Click("Latest News");
            Player.Click("Quit");
            // The opened pages and the quit request are checked through the host's log and quit
            // flag.
            Assert.Contains("[Log] OpenURL https://discord.gg/INVITE_CODE", Host.log);
            Assert.Contains("[Log] Steam overlay opens https://steamcommunity.com/app/STEAM_APP_ID/allnews/", Host.log);
            Assert.True(Host.quitRequested);
        }

        [Fact]
        public void SettingsAreSavedAndAppliedInTheGame()
        {
            Host.Frame();
            Player.Click("Settings");
            var settings = UnityEngine.Object.FindObjectOfType<UISettingsManager>();
            Player.Click("Fog");
            Player.Click("ToolTips");
            // vSyncCount is set to 1 first so that clicking vsync turns it off and stores 0.
            QualitySettings.vSyncCount = 1;
            Player.Click("vsync");
            settings.qualityDropdown.value = 1;
            settings.mainSlider.value = 0.4f;
            settings.sensitivitySlider.GetComponent<Slider>().value = 2.5f;
            settings.mouseSmoothSlider.GetComponent<Slider>().value = 0.3f;
            Assert.Equal((0, 0, 1, 0.4f), (PlayerPrefs.GetInt("Fog"), PlayerPrefs.GetInt("ToolTips"), PlayerPrefs.GetInt("QualityLevel"), PlayerPrefs.GetFloat("Volume")));
            Assert.Equal((2.5f, 0.3f), (PlayerPrefs.GetFloat("Sensitivity"), PlayerPrefs.GetFloat("MouseSmoothing")));
            Assert.Equal(0.4f, AudioListener.volume);
            Assert.Equal(0, PlayerPrefs.GetInt("VSync"));

            // A new run starts with the engine's own count; the saved one is applied again.
            QualitySettings.vSyncCount = 1;
            // In the game, past the performance check's first measure (15 s of play).
            Assert.True(Game.NewGame("Tuned", Difficulty.Medium));
            Host.Run(8);
            // With fog off, the test expects a far clip plane of 1200 and the height fog disabled.
            Assert.Equal((1200f, false), (Camera.main.farClipPlane, GameManager.instance.heightFogGlobal.enabled));
            Assert.False(UISettingsManager.tutorial);
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            Assert.Equal(0, QualitySettings.vSyncCount);
            // The in-game settings manager shows the same stored quality and volume as the menu's.
            Assert.Equal((1, 0.4f), (World.settings.qualityDropdown.value, World.settings.mainSlider.value));
        }
    }
}
