/*
 * Runs the main menu's save list and difficulty selection. LoadSaveSlots turns each .es3 file
 * under the Saves folder into a UI row, newest first. Selecting a row writes that file's path into
 * ES3Settings.defaultSettings.path, which the highlight pass compares against and which stays set
 * when the "Test" scene loads. Starting a new game writes a new path and the static difficulty
 * instead. Deletion is two-step: a request records deletingSaveName and opens the confirm panel,
 * and confirming deletes that file and rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Group3d.Notifications;
using SlimUI.ModernMenu;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    [Serializable]
    public class SaveSlot
    {
        /// <summary>
        /// File name including the ".es3" extension, not a path; "Saves/" is prefixed wherever a
        /// file is read.
        /// </summary>
        public string save;
        public DateTime date;
        /// <summary>
        /// Null when the file holds no usable screenshot; LoadSaveSlots destroys these textures
        /// before each rebuild.
        /// </summary>
        public Texture ss;
    }

    List<SaveSlot> saves = new List<SaveSlot>();
    public static MenuManager instance;

    public GameObject saveSlotDeletePanel;

    public GameObject saveSlotUIObject;
    public Transform saveSlotContent;

    public TMP_InputField saveNameInputField;

    /// <summary>
    /// Static, so the value chosen in CreateNewSaveSlot is still readable after the scene change.
    /// </summary>
    public static DifficultyManager.Difficulty difficulty = DifficultyManager.Difficulty.Medium;

    public bool saveSelected;

    public TextMeshProUGUI versionText;

    public TextMeshProUGUI gamepadInfoText;

    public TMP_Dropdown difficultyDropdown;

    public CanvasGroup infoCanvasGroup;

    public TextMeshProUGUI infoNameText;
    public TextMeshProUGUI infoCashText;
    public TextMeshProUGUI infoDateText;
    public TextMeshProUGUI infoDifficultyText;
    public RawImage infoImage;

    private bool loading = false;

    /// <summary>
    /// Returns true without checks when there is no input field or no list. On an empty or
    /// duplicate name it clears the field, shows the reason in the placeholder, and returns false.
    /// </summary>
    public bool CanCreateNewSave()
    {
        if (!saveNameInputField || saves == null)
        {
            return true;
        }

        if (saveNameInputField.text.Length <= 0)
        {
            saveNameInputField.text = "";
            saveNameInputField.placeholder.GetComponent<TextMeshProUGUI>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "Cannot Be Empty");
            return false;
        }

        // Compares the typed name plus ".es3" with the stored file names using exact string
        // equality, so "Save_1" matches "Save_1.es3" but not "save_1.es3".
        if (saves.Count > 0 && ContainsSave(saveNameInputField.text + ".es3"))
        {
            saveNameInputField.text = "";
            saveNameInputField.placeholder.GetComponent<TextMeshProUGUI>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "Already Have This Save");
            return false;
        }

        return true;
    }

    private bool ContainsSave(string str)
    {
        foreach (var s in saves)
        {
            if (s.save == str)
            {
                return true;
            }
        }

        return false;
    }

    void Start()
    {
        instance = this;

        LoadSaveSlots();

        versionText.text = Application.version;

        // The integer Random.Range excludes its upper bound, so the suggested name runs from
        // Save_0 to Save_999998.
        saveNameInputField.text = "Save_" + UnityEngine.Random.Range(0, 999999).ToString();

        Time.timeScale = 1;

        // Mother adds its handlers to these events with += in Start, so without this reset the
        // handlers from an earlier game session would still be attached.
        SaveManager.OnLoad = null;
        SaveManager.OnSave = null;

        var list = new List<string>();

        difficultyDropdown.ClearOptions();
        // This order fixes the indices 0 to 2 that CreateNewSaveSlot casts directly to
        // DifficultyManager.Difficulty, so it must follow that enum.
        list.Add(LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "Difficulty_Easy"));
        list.Add(LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "Difficulty_Medium"));
        list.Add(LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "Difficulty_Hard"));

        difficultyDropdown.AddOptions(list);
        // Selects Medium without raising the dropdown's change event.
        difficultyDropdown.SetValueWithoutNotify(1);

        // When Application.genuine is false, an error is logged and GameManager.cracked is set;
        // the menu keeps working.
        if (!Application.genuine)
        {
            Debug.LogError("This application is cracked");

            GameManager.cracked = true;
        }
    }

    void Update()
    {
        if (Debug.isDebugBuild)
        {
            // Debug builds only: F5 or F6 wipes every PlayerPrefs key.
            if (Keyboard.current.f5Key.wasPressedThisFrame || Keyboard.current.f6Key.wasPressedThisFrame)
            {
                // Tüm PlayerPrefs verilerini siler.
                PlayerPrefs.DeleteAll();

                Debug.LogError("Kayıt temizlendi");
            }
        }

        // Rewritten every frame, so the text follows a gamepad being plugged in or removed.
        if (Gamepad.current != null)
        {
            gamepadInfoText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "Gamepad Detected");
        }
        else
        {
            gamepadInfoText.text = "";
        }
    }

    //Kaydı listeden bulur
    private SaveSlot GetSlot(string str)
    {
        foreach (var s in saves)
        {
            if (s.save == str)
            {
                return s;
            }
        }

        return null;
    }

    private void LoadSaveSlots()
    {
        Extents.Clear(saveSlotContent);

        // The screenshots of the rows being rebuilt go with them.
        foreach (var s in saves)
        {
            if (s.ss)
            {
                Destroy(s.ss);
            }
        }
        saves.Clear();
        DirectoryInfo dir = new DirectoryInfo(Path.Combine(Application.persistentDataPath, "Saves"));
        // Only the .es3 files in the Saves folder are listed, as the loads below read each one
        // through "Saves/" plus its file name; with no folder yet there are none.
        FileInfo[] info = dir.Exists ? dir.GetFiles("*.es3") : new FileInfo[0];
        foreach (FileInfo f in info)
        {
            DateTime lastSaveDate = DateTime.Now;
            // A file whose date cannot be read still gets a row, but a disabled one, and it never
            // enters saves. Such a row can't be selected, highlighted by name, or deleted from
            // this list.
            try
            {
                lastSaveDate = ES3.Load<DateTime>("LastPlayDate", "Saves/" + f.Name, DateTime.Now);
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
                var slotObject = Instantiate(saveSlotUIObject, saveSlotContent);
                var slotUI = slotObject.GetComponent<UIContent>();
                slotUI.nameText.text = "[BROKEN SAVE]" + f.Name;
                slotUI.GetComponent<Button>().interactable = false;

                continue;
            }

            SaveSlot slot = new SaveSlot();
            slot.date = lastSaveDate;
            slot.save = f.Name;

            // LoadImage resizes the texture to the stored image, so 480x270 is only its size until
            // then.
            Texture2D ss = new Texture2D(480, 270);
            byte[] bytes = new byte[1];
            try
            {
                bytes = ES3.Load<byte[]>("Screenshot", "Saves/" + f.Name, new byte[1]);
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }

            // The fallback array has one byte, so any stored screenshot of five bytes or fewer
            // counts as none and its texture is freed.
            if (bytes.Length > 5)
            {
                ss.LoadImage(bytes);
                slot.ss = ss;
            }
            else
            {
                Destroy(ss);
            }

            saves.Add(slot);
        }

        //Sıraya dizme
        saves = saves.OrderBy(x => x.date).Reverse<SaveSlot>().ToList();

        //Kayıtları UI objelere dönüştürüp aktarma
        foreach (var s in saves)
        {
            var slotObject = Instantiate(saveSlotUIObject, saveSlotContent);
            var slotUI = slotObject.GetComponent<UIContent>();
            // Uses the same "Saves/name" form that SaveSlotSelected writes into ES3Settings, which
            // is what lets UpdateSelectedSaveSlot match a row to the selection.
            slotUI.stringData = string.Format("Saves/{0}", s.save);
            slotUI.nameText.text = s.save.Replace(".es3", "");

            DifficultyManager.Difficulty difficulty = DifficultyManager.Difficulty.Medium;
            try
            {
                difficulty = ES3.Load<DifficultyManager.Difficulty>("Difficulty", "Saves/" + s.save, DifficultyManager.Difficulty.Medium);
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }


            slotUI.descriptionText.text = s.date.ToShortDateString() + " " + s.date.ToShortTimeString() + "\n" + LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "Difficulty_" + difficulty.ToString());
            slotUI.rawImage.texture = s.ss;

            // Each iteration has its own s, so each row's click handlers act on that row's save.
            slotUI.onClickEvent.AddListener(() =>
            {
                SaveSlotSelected(s.save);
            });

            slotUI.onSecondClickEvent.AddListener(() =>
            {
                SaveSlotTryToDelete(s.save);
            });
        }

        // Selects the newest save automatically; with none left, nothing is selected (the old
        // rows are destroyed only at the end of the frame, so the highlight pass still sees them).
        if (saves.Count > 0)
        {
            SaveSlotSelected(saves[0].save);
        }
        else
        {
            UpdateSelectedSaveSlot();
            saveSelected = false;
        }
    }

    public void OnCreateNewGame()
    {
        if (CanCreateNewSave())
        {
            CreateNewSaveSlot();
        }
    }

    /// <summary>
    /// The loading flag stops a second press from starting another scene load. Nothing happens
    /// until a save is selected.
    /// </summary>
    public void OnLoadGame()
    {
        if (loading)
        {
            return;
        }

        if (saveSelected)
        {
            loading = true;
            FindObjectOfType<UIMenuManager>().LoadScene("Test");
        }
    }

    public void CreateNewSaveSlot()
    {
        if (loading)
        {
            return;
        }

        loading = true;

        difficulty = (DifficultyManager.Difficulty)difficultyDropdown.value;

        ES3Settings.defaultSettings.path = string.Format("Saves/{0}.es3", saveNameInputField.text);
        FindObjectOfType<UIMenuManager>().LoadScene("Test");
    }

    private SaveSlot selectedSaveSlot;

    /// <summary>
    /// Sets saveSelected even when the name is not found. In that case the info panel is hidden,
    /// and the ES3 path keeps its previous value for the highlight pass.
    /// </summary>
    public void SaveSlotSelected(string str)
    {
        saveSelected = true;

        if (saves.Count > 0)
        {
            SaveSlot slot = GetSlot(str);

            if (slot != null)
            {
                selectedSaveSlot = slot;
                var path = string.Format("Saves/{0}", selectedSaveSlot.save);
                ES3Settings.defaultSettings.path = path;

                infoCanvasGroup.alpha = 1;

                if (slot.ss)
                {
                    infoImage.texture = slot.ss;
                    infoImage.color = Color.white;
                }
                else
                {
                    // With no screenshot, the previous texture stays assigned but is tinted black.
                    infoImage.color = Color.black;
                }

                infoNameText.text = slot.save.Replace(".es3", "");
                infoDateText.text = slot.date.ToShortDateString() + " " + slot.date.ToShortTimeString();

                float money = 0;
                try
                {
                    // The N1 format below shows one decimal with group separators; for example
                    // 1234.5 becomes "1,234.5" in an English culture. A missing or unreadable
                    // value shows as 0.0.
                    money = ES3.Load<float>("Money", path, 0);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.StackTrace + " " + e.Message);
                }

                infoCashText.text = money.ToString("N1") + "<color=green>$</color>";

                DifficultyManager.Difficulty difficulty = DifficultyManager.Difficulty.Medium;
                try
                {
                    difficulty = ES3.Load<DifficultyManager.Difficulty>("Difficulty", "Saves/" + slot.save, DifficultyManager.Difficulty.Medium);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.StackTrace + " " + e.Message);
                }
                infoDifficultyText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "Difficulty_" + difficulty.ToString());
            }
            else
            {
                infoCanvasGroup.alpha = 0;
            }
        }
        else
        {
            infoCanvasGroup.alpha = 0;
        }

        UpdateSelectedSaveSlot();
    }

    /// <summary>
    /// Visits every child, including disabled rows and rows still waiting to be destroyed. Only
    /// matching rows set saveSelected; nothing here clears it.
    /// </summary>
    private void UpdateSelectedSaveSlot()
    {
        for (int i = 0; i < saveSlotContent.childCount; i++)
        {
            var ui = saveSlotContent.GetChild(i).GetComponent<UIContent>();
            // For example, selecting "Save_1.es3" stores "Saves/Save_1.es3", and only the row
            // built from that file shows its highlight.
            if (ui.stringData == ES3Settings.defaultSettings.path)
            {
                ui.targetObject.SetActive(true);
                saveSelected = true;
            }
            else
            {
                ui.targetObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Entry point for a row's second click. SaveSlotDelete instead targets whichever slot is
    /// currently selected.
    /// </summary>
    public void SaveSlotTryToDelete(string str)
    {
        deletingSaveName = str;
        saveSlotDeletePanel.SetActive(true);
    }

    string deletingSaveName;
    public void SaveSlotDelete()
    {
        if (selectedSaveSlot == null)
        {
            return;
        }

        deletingSaveName = selectedSaveSlot.save;
        saveSlotDeletePanel.SetActive(true);
    }

    /// <summary>
    /// An unknown name deletes nothing, but the list is still rebuilt, which reselects the newest
    /// remaining save.
    /// </summary>
    public void SaveSlotDeleted()
    {
        SaveSlot slot = GetSlot(deletingSaveName);

        if (slot != null)
        {
            ES3.DeleteFile("Saves/" + slot.save);
        }

        LoadSaveSlots();
        saveSlotDeletePanel.SetActive(false);
    }

    public void SaveSlotDeleteCancelled()
    {
        saveSlotDeletePanel.SetActive(false);
    }

    public void OnClickDiscord()
    {
        Application.OpenURL("https://discord.gg/INVITE_CODE");
    }

    public void OnClickLatestNews()
    {
        SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/app/STEAM_APP_ID/allnews/", EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
    }

    public void OnClickClose()
    {
        Application.Quit();
    }
}
