/*
 * Builds the menu scene's objects: a camera, one canvas that holds every control, a MenuManager
 * whose fields point at those controls, a settings panel, a loading screen and a music player.
 * Each button, toggle, slider, dropdown and input field is connected by passing its event, the
 * target component and a handler name to Wire, mostly through nameof. The small public helpers at
 * the end build a control together with the child texts it needs, and TabletApps imports them with
 * using static.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SlimUI.ModernMenu;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The "Menu" scene: the save list with its info panel, the new-game and continue buttons, the
    /// delete confirmation, the links, the settings panel, the loading screen with its fade, and the
    /// music player.
    /// </summary>
    public static class MenuScene
    {
        public static void Build()
        {
            var camera = Go("Main Camera", null, 0, 1, -10);
            // The MainCamera tag is what Camera.main looks for.
            camera.tag = "MainCamera";
            camera.Add<Camera>();

            // Only the canvas transform is kept, as the parent for every menu control.
            var canvas = Ui<Canvas>("Canvas", null).transform;

            var menu = Go("Menu Manager").Add<MenuManager>();
            menu.saveSlotDeletePanel = Go("Delete Panel", canvas);
            // The confirmation panel starts hidden, so its Yes and No buttons, created on it
            // below, can only be reached once something shows it.
            menu.saveSlotDeletePanel.SetActive(false);
            // saveSlotUIObject holds the template row built by SaveSlotPrefab, not a row on the
            // canvas.
            menu.saveSlotUIObject = SaveSlotPrefab();
            menu.saveSlotContent = Ui<RectTransform>("Save Slots", canvas);
            menu.saveNameInputField = Input("Save Name", canvas);
            menu.versionText = Text("Version", canvas);
            menu.gamepadInfoText = Text("Gamepad Info", canvas);
            menu.difficultyDropdown = Ui<TMP_Dropdown>("Difficulty", canvas);
            // The caption is a child named Label, which TMP_Dropdown needs in order to show the
            // selected option.
            menu.difficultyDropdown.captionText = Text("Label", menu.difficultyDropdown.transform);
            // The info fields sit under one CanvasGroup, so its alpha and interactable settings
            // cover all five of them together.
            var info = Ui<CanvasGroup>("Save Info", canvas);
            menu.infoCanvasGroup = info;
            menu.infoNameText = Text("Name", info.transform);
            menu.infoCashText = Text("Cash", info.transform);
            menu.infoDateText = Text("Date", info.transform);
            menu.infoDifficultyText = Text("Difficulty", info.transform);
            menu.infoImage = Ui<RawImage>("Screenshot", info.transform);

            // UIMenuManager gets no fields here, and nothing in this method refers to it again.
            var uiMenu = Go("UI Menu Manager").Add<UIMenuManager>();

            // Handlers are named with nameof, so renaming a MenuManager method breaks the build
            // instead of leaving the button wired to nothing.
            Wire(Button("New Game", canvas).onClick, menu, nameof(MenuManager.OnCreateNewGame));
            Wire(Button("Continue", canvas).onClick, menu, nameof(MenuManager.OnLoadGame));
            Wire(Button("Delete", canvas).onClick, menu, nameof(MenuManager.SaveSlotDelete));
            // Yes and No are children of the delete panel, not of the canvas.
            Wire(Button("Yes", menu.saveSlotDeletePanel.transform).onClick, menu, nameof(MenuManager.SaveSlotDeleted));
            Wire(Button("No", menu.saveSlotDeletePanel.transform).onClick, menu, nameof(MenuManager.SaveSlotDeleteCancelled));
            Wire(Button("Discord", canvas).onClick, menu, nameof(MenuManager.OnClickDiscord));
            Wire(Button("Latest News", canvas).onClick, menu, nameof(MenuManager.OnClickLatestNews));
            Wire(Button("Quit", canvas).onClick, menu, nameof(MenuManager.OnClickClose));

            var settings = Settings(canvas);
            // The Settings button targets the panel's GameObject with the plain string SetActive
            // and the argument true, so this name, unlike the nameof ones, is not checked when
            // compiling.
            Wire(Button("Settings", canvas).onClick, settings.gameObject, "SetActive", true);

            Loading();

            var music = Go("Music Player");
            music.Add<AudioSource>();
            // The two clips carry only names and are listed menu first, then station.
            music.Add<MusicPlayer>().audioClips = new[] { new AudioClip { name = "Menu Theme" }, new AudioClip { name = "Station Theme" } };
        }

        // A row of the save list: clicking it selects the save, its delete button asks to delete it.
        static GameObject SaveSlotPrefab()
        {
            var row = Prefab("Save Slot");
            // The RectTransform is added by hand because this row comes from Prefab rather than
            // from the control helpers.
            row.AddComponent<RectTransform>();
            var content = row.Add<UIContent>();
            content.resetAfter = true;
            content.resetAfterSecond = true;
            content.nameText = Text("Name", row.transform);
            content.descriptionText = Text("Description", row.transform);
            content.rawImage = Ui<RawImage>("Screenshot", row.transform);
            // targetObject is the Selected marker, a child that starts inactive.
            content.targetObject = Go("Selected", row.transform);
            content.targetObject.SetActive(false);
            // The row itself is a Button routed to OnClick, while the nested Delete button is a
            // separate Button routed to OnSecondClick, so the two clicks reach different UIContent
            // methods.
            Wire(row.Add<Button>().onClick, content, nameof(UIContent.OnClick));
            Wire(Button("Delete", row.transform).onClick, content, nameof(UIContent.OnSecondClick));
            return row;
        }

        // The settings panel: each control calls its handler, as the menu wires them.
        public static UISettingsManager Settings(Transform parent)
        {
            // UISettingsManager sits on the panel object itself, so the returned manager's
            // gameObject is the whole panel that the Settings button activates.
            var panel = Ui<RectTransform>("Settings", parent);
            var s = panel.gameObject.Add<UISettingsManager>();
            // VSync, camera effects, tooltips and the invert labels are stored as GameObjects,
            // while fog, illegal activities, thief, events and Twitch are stored as
            // TextMeshProUGUI components.
            s.vsynctext = Text("VSync", panel).gameObject;
            s.cameraeffectstext = Text("Camera Effects", panel).gameObject;
            s.qualityDropdown = Ui<TMP_Dropdown>("Quality", panel);
            s.fogText = Text("Fog", panel);
            s.tonemappingToggle = Toggle("Tonemapping", panel);
            s.motionBlurToggle = Toggle("Motion Blur", panel);
            // The profile is created in memory, and one Tonemapping and one MotionBlur override
            // are added to its components, matching the two toggles.
            s.volumeProfile = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
            s.volumeProfile.components.Add(ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.Tonemapping>());
            s.volumeProfile.components.Add(ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.MotionBlur>());
            s.resolutionDropdown = Ui<TMP_Dropdown>("Resolution", panel);
            s.fullscreenDropdown = Ui<TMP_Dropdown>("Fullscreen", panel);
            s.languageDropdown = Ui<TMP_Dropdown>("Language", panel);
            s.tooltipstext = Text("Tooltips", panel).gameObject;
            s.invertmouseXtext = Text("Invert X", panel).gameObject;
            s.invertmouseYtext = Text("Invert Y", panel).gameObject;
            s.illegalActivitiesText = Text("Illegal Activities", panel);
            s.thiefText = Text("Thief", panel);
            s.eventsText = Text("Events", panel);
            // Main volume spans 0 to 1 while music, SFX and ambient span -80 to 0, so the volume
            // handlers receive values on two different scales.
            s.mainSlider = Slider("Main Volume", panel, 0, 1);
            s.musicSlider = Slider("Music Volume", panel, -80, 0);
            s.sfxSlider = Slider("SFX Volume", panel, -80, 0);
            s.ambientSlider = Slider("Ambient Volume", panel, -80, 0);
            // Sensitivity and smoothing keep only the slider's GameObject, which is why their
            // events are reached through GetComponent<Slider>() below.
            s.sensitivitySlider = Slider("Sensitivity", panel, 0.1f, 2).gameObject;
            s.mouseSmoothSlider = Slider("Mouse Smoothing", panel, 0, 1).gameObject;
            s.twitchIntegrationText = Text("Twitch", panel);
            s.oauthInputField = Input("OAuth", panel);
            s.nickInputField = Input("Nick", panel);
            s.channelInputField = Input("Channel", panel);
            // The music group is given a new, empty AudioMixer.
            s.musicMixer = new UnityEngine.Audio.AudioMixerGroup { audioMixer = new UnityEngine.Audio.AudioMixer() };

            // Dropdowns, toggles and sliders report each new value through onValueChanged, while
            // the three input fields use onEndEdit, so their handlers run once editing finishes
            // rather than on every keystroke.
            Wire(s.resolutionDropdown.onValueChanged, s, nameof(UISettingsManager.Resolution));
            Wire(s.fullscreenDropdown.onValueChanged, s, nameof(UISettingsManager.FullScreen));
            Wire(s.languageDropdown.onValueChanged, s, nameof(UISettingsManager.Language));
            Wire(s.tonemappingToggle.onValueChanged, s, nameof(UISettingsManager.Tonemapping));
            Wire(s.motionBlurToggle.onValueChanged, s, nameof(UISettingsManager.MotionBlur));
            Wire(s.mainSlider.onValueChanged, s, nameof(UISettingsManager.MainVolumeSlider));
            Wire(s.musicSlider.onValueChanged, s, nameof(UISettingsManager.MusicSlider));
            Wire(s.sfxSlider.onValueChanged, s, nameof(UISettingsManager.SFXSlider));
            Wire(s.ambientSlider.onValueChanged, s, nameof(UISettingsManager.AmbientSlider));
            Wire(s.sensitivitySlider.GetComponent<Slider>().onValueChanged, s, nameof(UISettingsManager.SensitivitySlider));
            Wire(s.mouseSmoothSlider.GetComponent<Slider>().onValueChanged, s, nameof(UISettingsManager.SensitivitySmoothing));
            Wire(s.oauthInputField.onEndEdit, s, nameof(UISettingsManager.OnOAuth));
            Wire(s.nickInputField.onEndEdit, s, nameof(UISettingsManager.OnNick));
            Wire(s.channelInputField.onEndEdit, s, nameof(UISettingsManager.OnChannel));
            // Each of these ten handlers gets a button named after it, and Button sets the label
            // to that name, so one string names the object, labels the button and picks the
            // method.
            foreach (var handler in new[]
            {
                nameof(UISettingsManager.ToolTips), nameof(UISettingsManager.vsync), nameof(UISettingsManager.InvertMouseX),
                nameof(UISettingsManager.InvertMouseY), nameof(UISettingsManager.OnIllegalActivities), nameof(UISettingsManager.OnThief),
                nameof(UISettingsManager.OnEvents), nameof(UISettingsManager.CameraEffects), nameof(UISettingsManager.Fog),
                nameof(UISettingsManager.OnTwitchIntegration)
            })
                Wire(Button(handler, panel).onClick, s, handler);
            return s;
        }

        // The loading screen kept across scenes, with the fade in front of it.
        static void Loading()
        {
            var root = Go("Loading Manager");
            var load = root.Add<LoadManager>();
            load.loadingMenu = Ui<Canvas>("Loading Canvas", root.transform);
            // The canvas and its raycaster both start disabled, so the loading screen is neither
            // drawn nor catches clicks until something enables them.
            load.loadingMenu.enabled = false;
            load.graphicRaycaster = load.loadingMenu.gameObject.Add<GraphicRaycaster>();
            load.graphicRaycaster.enabled = false;
            // The loading bar spans 0 to 1.
            load.loadingBar = Slider("Loading Bar", load.loadingMenu.transform, 0, 1);
            load.loadPromptText = Text("Prompt", load.loadingMenu.transform);
            load.userPromptKey = KeyCode.Space;
            load.waitForInput = true;

            var fade = Ui<CanvasGroup>("Fade", root.transform);
            // The fade starts fully transparent, and its FadeController is pointed at that same
            // group.
            fade.alpha = 0;
            fade.gameObject.Add<FadeController>().canvasGroup = fade;
        }

        /// <summary>
        /// The other helpers use Text for their child labels.
        /// </summary>
        public static TextMeshProUGUI Text(string name, Transform parent) => Ui<TextMeshProUGUI>(name, parent);

        /// <summary>
        /// Every label is set to the button's own name, so a button's object name and visible text
        /// always match.
        /// </summary>
        public static Button Button(string name, Transform parent)
        {
            var b = Ui<Button>(name, parent);
            Text("Label", b.transform).text = name;
            return b;
        }

        /// <summary>
        /// Unlike Button, Toggle leaves its Label text unset.
        /// </summary>
        public static Toggle Toggle(string name, Transform parent)
        {
            var t = Ui<Toggle>(name, parent);
            Text("Label", t.transform);
            return t;
        }

        /// <summary>
        /// Only the range is set, and the slider's current value is left as it was.
        /// </summary>
        public static Slider Slider(string name, Transform parent, float min, float max)
        {
            var s = Ui<Slider>(name, parent);
            s.minValue = min;
            s.maxValue = max;
            return s;
        }

        public static TMP_InputField Input(string name, Transform parent)
        {
            var f = Ui<TMP_InputField>(name, parent);
            // The placeholder and text children are assigned because a TMP_InputField shows its
            // content through these references.
            f.placeholder = Text("Placeholder", f.transform);
            f.textComponent = Text("Text", f.transform);
            return f;
        }
    }
}
