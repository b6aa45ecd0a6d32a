/*
 * Loads saved PlayerPrefs into the settings menu's controls and into engine, rendering, audio and
 * localization state, then writes each change back to PlayerPrefs as the player uses the menu.
 * Start runs once: it fills the resolution, screen mode, language and quality dropdowns, applies
 * each saved toggle to its static field and its ON/OFF label, seeds the slider statics, subscribes
 * to locale changes and then deactivates its own GameObject. Each public handler sets or flips one
 * setting, saves it and refreshes its label from the "Menu" string table. The public statics
 * expose the results and keep their field defaults until Start assigns them. OnLanguageChanged
 * rewrites every label in the new language, and OnDestroy removes that subscription.
 */
using System;
using AtmosphericHeightFog;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Localization;
using TMPro;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.Rendering.Universal;

namespace SlimUI.ModernMenu{
	/// <summary>
	/// Every ON/OFF label is plain text set from the "Menu" table, so each setting is written in
	/// three places that must agree: Start, its handler and OnLanguageChanged.
	/// </summary>
	public class UISettingsManager : MonoBehaviour {
		[Header("VIDEO SETTINGS")]
		public GameObject vsynctext;
		public GameObject cameraeffectstext;
		public TMP_Dropdown qualityDropdown;
		public TextMeshProUGUI fogText;
		public Toggle tonemappingToggle;
		public Toggle motionBlurToggle;
		public VolumeProfile volumeProfile;

		public TMP_Dropdown resolutionDropdown;
		public TMP_Dropdown fullscreenDropdown;
		public TMP_Dropdown languageDropdown;

		[Header("GAME SETTINGS")]
		public GameObject tooltipstext;

		/// <summary>
		/// The static values keep these defaults until Start loads the saved ones; Update then
		/// keeps the two slider values current while the panel is active.
		/// </summary>
		public static float sliderValueSensitivity = 1.0f;
		public static float sliderValueSmoothing = 0.0f;
		public static bool invertMouseX = false;
        public static bool invertMouseY = false;
		/// <summary>
		/// Each of these flags is read from PlayerPrefs as 1 for on. InvertedX, InvertedY and
		/// TwitchActive count as off when unsaved, while IllegalActivities, Thief and Events count
		/// as on.
		/// </summary>
		public static bool twitchActive = false;
        public static bool illegalActivities = true;
        public static bool thief = true;
        public static bool events = true;
		[Header("CONTROLS SETTINGS")]
        public GameObject invertmouseXtext;
        public GameObject invertmouseYtext;
		public TextMeshProUGUI illegalActivitiesText;
		public TextMeshProUGUI thiefText;
		public TextMeshProUGUI eventsText;
		public Slider mainSlider;
		public Slider musicSlider;
        public Slider sfxSlider;
        public Slider ambientSlider;
        public GameObject sensitivitySlider;
        public GameObject mouseSmoothSlider;

		public TextMeshProUGUI twitchIntegrationText;
		public TMP_InputField oauthInputField;
		public TMP_InputField nickInputField;
		public TMP_InputField channelInputField;
		/// <summary>
		/// These are filled from the input fields in Start and from the OnOAuth, OnNick and
		/// OnChannel handlers. Each is saved under a PlayerPrefs key of the same name.
		/// </summary>
		public static string oauth;
		public static string nick;
		public static string channel;

		/// <summary>
		/// This holds the size last chosen or matched at startup. It stays the default struct if
		/// the current screen size is not in the list.
		/// </summary>
		private Resolution resolution;
		/// <summary>
		/// Resolution passes this mode along, so a screen mode picked earlier is kept when the size
		/// changes.
		/// </summary>
		private FullScreenMode fullScreenMode;
        /// <summary>
        /// This list is parallel to the resolution dropdown's options: entry i is the Resolution
        /// behind option i.
        /// </summary>
        private List<Resolution> resolutions = new List<Resolution>();
        
        public AudioMixerGroup musicMixer;
		/// <summary>
		/// The first Volume found in Start, inactive ones included. CameraEffects enables or
		/// disables it. It is null if the scene has none, and every use checks for that.
		/// </summary>
		private Volume volume;
		private HeightFogGlobal heightFogGlobal;
        public static bool tutorial = true;

		/// <summary>
		/// The panel is shown again after Start has hidden it, so this re-syncs the quality
		/// dropdown with the engine's actual level each time, without firing the listener that
		/// would save it.
		/// </summary>
		private void OnEnable()
        {
			qualityDropdown.SetValueWithoutNotify(QualitySettings.GetQualityLevel());
		}

        public void Start(){
            // Passing true lets these searches find inactive objects. The panel deactivates itself
            // at the end of Start, so these lookups happen only once.
            volume = FindObjectOfType<Volume>(true);
            heightFogGlobal = FindObjectOfType<HeightFogGlobal>(true);

			// A Slider clamps its value to its range, so the maximum is raised to 4 before the
			// saved value is assigned. A saved 3.5 would otherwise be cut to the inspector
			// maximum.
			sensitivitySlider.GetComponent<Slider>().maxValue = 4.0f;
			sensitivitySlider.GetComponent<Slider>().value = PlayerPrefs.GetFloat("Sensitivity", 1.0f);
			mouseSmoothSlider.GetComponent<Slider>().value = PlayerPrefs.GetFloat("MouseSmoothing", 0.75f);
            
			// resolution dropdown setup
            List<string> resNames = new List<string>();
            int index = 0;
            int resCounter = 0;
            // Screen.resolutions can list one size several times, for example 1920x1080 at 60 Hz
            // and at 144 Hz. Only the first entry for each width x height is kept, so the dropdown
            // shows "1920x1080" once.
            foreach(Resolution item in Screen.resolutions)
            {
                if (!resNames.Contains(item.width.ToString() + "x" + item.height.ToString()))
                {
                    resNames.Add(item.width.ToString()+"x"+item.height.ToString());
                    resolutions.Add(item);
                    // index is counted only among kept entries, so it matches the dropdown
                    // position. If no kept size equals the current one, option 0 is selected.
                    if (item.width == Screen.currentResolution.width && item.height == Screen.currentResolution.height)
                    {
                        index = resCounter;
                        resolution = item;
                    }
                    resCounter++;
                }
            }
			fullScreenMode = Screen.fullScreenMode;
            
			// resolution dropdown values setup
            resolutionDropdown.ClearOptions();
            resolutionDropdown.AddOptions(resNames);
			resolutionDropdown.SetValueWithoutNotify(index);
			resolutionDropdown.RefreshShownValue();

			// fullscreen dropdown setup
            List<string> screenModeNames = new List<string>();
			// The dropdown index is cast straight back to FullScreenMode in FullScreen. The
			// options must therefore stay in enum order with values counting from 0.
			foreach(FullScreenMode item in Enum.GetValues(typeof(FullScreenMode)))
			{
				screenModeNames.Add(item.ToString());
            }
			
			// fullscreen dropdown values setup
            fullscreenDropdown.ClearOptions();
            fullscreenDropdown.AddOptions(screenModeNames);
			// SetValueWithoutNotify keeps these setup writes from calling the change handlers,
			// which would save or apply the value again.
			fullscreenDropdown.SetValueWithoutNotify((int)Screen.fullScreenMode);
			fullscreenDropdown.RefreshShownValue();

			// language dropdown setup
            List<string> languages = new List<string>();
			int languageIndex = 0;
			int localeCounter = 0;
			foreach(Locale locale in LocalizationSettings.AvailableLocales.Locales)
			{
				languages.Add(locale.LocaleName);
				// Locales are matched by LocaleName, and the list is built in AvailableLocales
				// order. Language relies on that order when it indexes the same list.
				if(locale.LocaleName == LocalizationSettings.SelectedLocale.LocaleName)
					languageIndex = localeCounter;
				localeCounter++;
			}
			
			// language dropdown values setup
            languageDropdown.ClearOptions();
            languageDropdown.AddOptions(languages);
			languageDropdown.SetValueWithoutNotify(languageIndex);
			languageDropdown.RefreshShownValue();

            // When tooltips are saved as off, the tutorial flag is cleared and the tutorial
            // manager, if present, is advanced once.
            if (PlayerPrefs.GetInt("ToolTips", 1) == 0){
				tooltipstext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
				tutorial = false;
				if(TutorialManager.instance) TutorialManager.instance.Next();
            }
            else{
				tooltipstext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
				tutorial = true;
            }
            // The saved vSyncCount is applied first; without one the engine's count stays. Only
            // vSyncCount 0 and 1 get a label. Other counts keep whatever text the label already
            // has.
            QualitySettings.vSyncCount = PlayerPrefs.GetInt("VSync", QualitySettings.vSyncCount);
            if (QualitySettings.vSyncCount == 0){
				vsynctext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else if (QualitySettings.vSyncCount == 1){
				vsynctext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }
            // Only a saved 1 turns inversion on; any other stored value reads as off.
            if (PlayerPrefs.GetInt("InvertedX", 0) != 1){
                invertMouseX = false;
                invertmouseXtext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else{
                invertMouseX = true;
                invertmouseXtext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }
            if (PlayerPrefs.GetInt("InvertedY", 0) != 1){
                invertMouseY = false;
                invertmouseYtext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else{
                invertMouseY = true;
                invertmouseYtext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }
            if (PlayerPrefs.GetInt("IllegalActivities", 1) != 1){
                illegalActivities = false;
                illegalActivitiesText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else{
                illegalActivities = true;
                illegalActivitiesText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }
            if (PlayerPrefs.GetInt("Thief", 1) != 1){
                thief = false;
                thiefText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else{
                thief = true;
                thiefText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }
            if (PlayerPrefs.GetInt("Events", 1) != 1){
                events = false;
				eventsText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else{
                events = true;
                eventsText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }
            
            // quality dropdown values setup
            qualityDropdown.ClearOptions();
			List<string> qualityOptions = new List<string>(){
				LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "LOW"),
				LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "MEDIUM"),
				LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "HIGH")
			};
			// The dropdown shows the saved level, default 1 (MEDIUM). This does not call
			// QualitySettings.SetQualityLevel; the engine level changes only when the listener
			// below runs.
			int savedQualityLevel = PlayerPrefs.GetInt("QualityLevel", 1);
			qualityDropdown.AddOptions(qualityOptions);
			qualityDropdown.SetValueWithoutNotify(savedQualityLevel);
			// Options 0, 1 and 2 map directly to engine quality levels. Picking a level saves and
			// applies it, then sets the main camera's URP antialiasing: level 2 gets SMAA, and
			// levels 0 and 1 get none.
			qualityDropdown.onValueChanged.AddListener((int x)=>
			{
				PlayerPrefs.SetInt("QualityLevel", x);
				QualitySettings.SetQualityLevel(x);
    			// Any exception here is swallowed, for example when no camera is tagged
    			// MainCamera. The quality level has already been saved and applied by then.
    			try {
					if(x > 1) {
						UniversalAdditionalCameraData camData;
						if(Camera.main.TryGetComponent<UniversalAdditionalCameraData>(out camData))
							camData.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
					}
					else {
						UniversalAdditionalCameraData camData;
						if(Camera.main.TryGetComponent<UniversalAdditionalCameraData>(out camData))
							camData.antialiasing = AntialiasingMode.None;
					}
				}
				catch {}
			});

			// Startup antialiasing follows the engine's current quality level, with the same rule
			// as the listener: above 1 gets SMAA, otherwise none.
			int currentQuality = QualitySettings.GetQualityLevel();
			try {
				if(currentQuality > 1) {
					UniversalAdditionalCameraData camData;
					if(Camera.main.TryGetComponent<UniversalAdditionalCameraData>(out camData))
						camData.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
				}
				else {
					UniversalAdditionalCameraData camData;
					if(Camera.main.TryGetComponent<UniversalAdditionalCameraData>(out camData))
						camData.antialiasing = AntialiasingMode.None;
				}
			}
			catch {}
			cameraeffectstext.GetComponent<TMP_Text>().text = PlayerPrefs.GetInt("CameraEffects", 1) == 1 ? LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON") : LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
			// The camera-effects setting turns the whole Volume component on or off. Tonemapping
			// and motion blur below switch single overrides inside volumeProfile.
			if(volume)
				volume.enabled = PlayerPrefs.GetInt("CameraEffects", 1) == 1;
			
			// The toggle is set before the profile check, so its state reflects the saved value
			// even when the profile lacks a Tonemapping override. Only the override and the label
			// depend on the check.
			tonemappingToggle.isOn = PlayerPrefs.GetInt("Tonemapping", 1) == 1;
			Tonemapping ctTemp;
			if(volumeProfile && volumeProfile.TryGet<Tonemapping>(out ctTemp)){
				ctTemp.active = (tonemappingToggle.isOn == true);
				tonemappingToggle.GetComponentInChildren<TextMeshProUGUI>().text = (tonemappingToggle.isOn == true) ? LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON") : LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
			}

			motionBlurToggle.isOn = PlayerPrefs.GetInt("MotionBlur", 1) == 1;
			MotionBlur mbTemp;
			if(volumeProfile && volumeProfile.TryGet<MotionBlur>(out mbTemp)){
				mbTemp.active = (motionBlurToggle.isOn == true);
				motionBlurToggle.GetComponentInChildren<TextMeshProUGUI>().text = (motionBlurToggle.isOn == true) ? LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON") : LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
			}

			fogText.GetComponent<TMP_Text>().text = PlayerPrefs.GetInt("Fog", 1) == 1 ? LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON") : LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
			// Fog on pairs with a 200 far clip plane on the main camera and on a camera named "Car
			// Camera", if one exists; fog off uses 1200. Nothing here changes when no
			// HeightFogGlobal was found.
			if(heightFogGlobal) {
				heightFogGlobal.enabled = PlayerPrefs.GetInt("Fog", 1) == 1;
				Camera.main.farClipPlane = PlayerPrefs.GetInt("Fog", 1) == 1 ? 200f : 1200f;
				if(GameObject.Find("Car Camera")) GameObject.Find("Car Camera").GetComponent<Camera>().farClipPlane = PlayerPrefs.GetInt("Fog", 1) == 1 ? 200f : 1200f;
			}

            twitchActive = PlayerPrefs.GetInt("TwitchActive", 0) == 1;
			twitchIntegrationText.text = twitchActive ? LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON") : LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            // The three Twitch input fields are loaded only when the OAuth field is assigned. The
            // channel and nick fields are used inside the same check.
            if(oauthInputField) {
                oauthInputField.SetTextWithoutNotify(PlayerPrefs.GetString("OAuth", ""));
                oauth = oauthInputField.text;
                channelInputField.SetTextWithoutNotify(PlayerPrefs.GetString("Channel", ""));
                channel = channelInputField.text;
                nickInputField.SetTextWithoutNotify(PlayerPrefs.GetString("Nick", ""));
                nick = nickInputField.text;
            }

            // This is called directly so the sensitivity and smoothing statics hold the loaded
            // slider values. Once the panel deactivates below, Unity stops calling Update.
            Update();

			// Assigning value, unlike SetValueWithoutNotify, raises the slider's onValueChanged.
			// Any handler bound to these sliders then runs with the saved value and applies it to
			// the listener or the mixer.
			mainSlider.value = PlayerPrefs.GetFloat("Volume", 1.0f);
			musicSlider.value = PlayerPrefs.GetFloat("MusicVolume", -20.0f);
            sfxSlider.value = PlayerPrefs.GetFloat("SFXVolume", 0.0f);
            ambientSlider.value = PlayerPrefs.GetFloat("AmbientVolume", -25.0f);

			// The subscription is made here, in Start, and released in OnDestroy. Deactivating the
			// panel does not remove it, so labels are updated even while the menu is hidden.
			LocalizationSettings.Instance.OnSelectedLocaleChanged+=OnLanguageChanged;
			this.gameObject.SetActive(false);
		}
    
		void OnDestroy()
		{
			LocalizationSettings.Instance.OnSelectedLocaleChanged-=OnLanguageChanged;
		}

		/// <summary>
		/// Labels are rewritten from current state, not from the locale argument. Toggles are read
		/// either from the statics or from PlayerPrefs, matching the source each setting's handler
		/// updates. VSync, as in Start, labels only counts 0 and 1.
		/// </summary>
		void OnLanguageChanged(Locale locale){
			// tooltips setting
            if (PlayerPrefs.GetInt("ToolTips", 1) == 0){
				tooltipstext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else{
				tooltipstext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }

			// VSYNC setting
            if (QualitySettings.vSyncCount == 0){
				vsynctext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else if (QualitySettings.vSyncCount == 1){
				vsynctext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }

			// inverted X setting
            if (invertMouseX == false){
                invertmouseXtext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else{
                invertmouseXtext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }

			// inverted Y setting
            if (invertMouseY == false){
                invertmouseYtext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else{
                invertmouseYtext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }

			// illegal activities setting
            if (illegalActivities == false){
                illegalActivitiesText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else{
                illegalActivitiesText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }

			// thief setting
            if (thief == false){
                thiefText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else{
                thiefText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }
            
			// mob events setting
			if (events == false){
                eventsText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else{
                eventsText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }

			// CAMERA EFFECTS setting
			cameraeffectstext.GetComponent<TMP_Text>().text = PlayerPrefs.GetInt("CameraEffects", 1) == 1 ? LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON") : LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");

			// FOG setting
			fogText.GetComponent<TMP_Text>().text = PlayerPrefs.GetInt("Fog", 1) == 1 ? LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON") : LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");

			// MOTION BLUR setting
			motionBlurToggle.GetComponentInChildren<TextMeshProUGUI>().text = PlayerPrefs.GetInt("MotionBlur", 1) == 1 ? LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON") : LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");

			// TONEMAPPING setting
			tonemappingToggle.GetComponentInChildren<TextMeshProUGUI>().text = PlayerPrefs.GetInt("Tonemapping", 1) == 1 ? LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON") : LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");

			// TWITCH INTEGRATION SETTING
			twitchIntegrationText.text = twitchActive ? LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON") : LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
		}

        /// <summary>
        /// Copies the slider values into the statics every frame while the menu is active.
        /// </summary>
        public void Update()
        {
            sliderValueSensitivity = sensitivitySlider.GetComponent<Slider>().value;
			sliderValueSmoothing = mouseSmoothSlider.GetComponent<Slider>().value;
        }

		/// <summary>
		/// index comes from the fullscreen dropdown built in Start, whose options follow the enum's
		/// order.
		/// </summary>
		public void FullScreen(int index)
        {
			fullScreenMode = (FullScreenMode)index;
			Screen.fullScreenMode = fullScreenMode;
        }

		/// <summary>
		/// index must lie within the deduplicated resolutions list, which has the same length as
		/// the dropdown's options. The current fullScreenMode is passed so the size change keeps
		/// the chosen mode.
		/// </summary>
		public void Resolution(int index){
			resolution = resolutions[index];
			Screen.SetResolution(resolution.width, resolution.height, fullScreenMode);
		}

		/// <summary>
		/// AudioListener.volume scales all audio in the range 0 to 1, which is why the saved
		/// default is 1.0.
		/// </summary>
		public void MainVolumeSlider(float value)
		{
			AudioListener.volume = value;
			PlayerPrefs.SetFloat("Volume", value);		
		}

		/// <summary>
		/// value goes unchanged to the mixer's exposed "Music" parameter. The slider range
		/// therefore sets the parameter's range, with a default of -20 when nothing is saved.
		/// </summary>
		public void MusicSlider(float value)
		{
			PlayerPrefs.SetFloat("MusicVolume", value);
			musicMixer.audioMixer.SetFloat("Music", value);
		}

        /// <summary>
        /// The same pattern applies to the "SFX" parameter, with a default of 0.
        /// </summary>
        public void SFXSlider(float value)
        {
            PlayerPrefs.SetFloat("SFXVolume", value);
            musicMixer.audioMixer.SetFloat("SFX", value);
        }

        /// <summary>
        /// The ambient slider drives the exposed parameter named "Ambiance", with a default of -25.
        /// </summary>
        public void AmbientSlider(float value)
        {
            PlayerPrefs.SetFloat("AmbientVolume", value);
			musicMixer.audioMixer.SetFloat("Ambiance", value);
        }

        /// <summary>
        /// This only saves the value. Update copies it into sliderValueSensitivity while the panel
        /// is active.
        /// </summary>
        public void SensitivitySlider()
        {
            PlayerPrefs.SetFloat("Sensitivity", sensitivitySlider.GetComponent<Slider>().value);
        }

        public void SensitivitySmoothing()
        {
            PlayerPrefs.SetFloat("MouseSmoothing", mouseSmoothSlider.GetComponent<Slider>().value);
        }

        /// <summary>
        /// The toggle is driven by the saved PlayerPrefs value rather than the tutorial static, and
        /// it saves the new state before the label changes.
        /// </summary>
        public void ToolTips()
        {
            if (PlayerPrefs.GetInt("ToolTips", 1) == 0){
				tutorial = true;
                PlayerPrefs.SetInt("ToolTips", 1);
				tooltipstext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
                
            }
            else{
				tutorial = false;
                PlayerPrefs.SetInt("ToolTips", 0);
				tooltipstext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
			// The tutorial manager is advanced on every toggle, in either direction, when one
			// exists.
			if(TutorialManager.instance) TutorialManager.instance.Next();
			// The day-cycle length is set only when both managers exist. With tooltips on, day 1
			// or earlier runs a fixed 300-minute cycle and later days use the difficulty value.
			// With tooltips off, the difficulty value is always used.
			if(EnviroSkyMgr.instance && DifficultyManager.instance) {
				if(tutorial) {
					if(EnviroSkyMgr.instance.GetCurrentDay() > 1)
						EnviroSkyMgr.instance.Time.cycleLengthInMinutes = DifficultyManager.instance.GetCycleLengthMultiplier();
					else
						EnviroSkyMgr.instance.Time.cycleLengthInMinutes = 300f;
				}
				else {
					EnviroSkyMgr.instance.Time.cycleLengthInMinutes = DifficultyManager.instance.GetCycleLengthMultiplier();
				}
			}
        }

		/// <summary>
		/// This only flips between 0 and 1. Any other vSyncCount is left as it is and the label
		/// does not change. The count in effect is saved.
		/// </summary>
		public void vsync()
		{
			if (QualitySettings.vSyncCount == 0){
				QualitySettings.vSyncCount = 1;
				vsynctext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }
			else if (QualitySettings.vSyncCount == 1){
				QualitySettings.vSyncCount = 0;
				vsynctext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
			}
			PlayerPrefs.SetInt("VSync", QualitySettings.vSyncCount);
		}

        /// <summary>
        /// Each invert handler flips its static, saves 1 or 0 and relabels. Start reads that saved
        /// value back with the rule that only 1 means on.
        /// </summary>
        public void InvertMouseX(){
            invertMouseX = !invertMouseX;
            if (invertMouseX) {
                PlayerPrefs.SetInt("InvertedX", 1);
                invertmouseXtext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }
            else{
                PlayerPrefs.SetInt("InvertedX", 0);
                invertmouseXtext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
        }

        public void InvertMouseY(){
            invertMouseY = !invertMouseY;
            if (invertMouseY) {
                PlayerPrefs.SetInt("InvertedY", 1);
                invertmouseYtext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }
            else{
                PlayerPrefs.SetInt("InvertedY", 0);
                invertmouseYtext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
        }

        /// <summary>
        /// The gameplay toggles save 0 when off and 1 when on, matching Start's default of 1, which
        /// means on when nothing is saved.
        /// </summary>
        public void OnIllegalActivities(){
            illegalActivities = !illegalActivities;
            if (!illegalActivities){
                PlayerPrefs.SetInt("IllegalActivities", 0);
                illegalActivitiesText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else{
                PlayerPrefs.SetInt("IllegalActivities", 1);
                illegalActivitiesText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }
        }

        public void OnThief(){
            thief = !thief;
            if (!thief){
                PlayerPrefs.SetInt("Thief", 0);
            thiefText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else{
                PlayerPrefs.SetInt("Thief", 1);
                thiefText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }
            
        }

        public void OnEvents(){
            events = !events;
            if (!events){
                PlayerPrefs.SetInt("Events", 0);
				eventsText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
            }
            else{
                PlayerPrefs.SetInt("Events", 1);
                eventsText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
            }    
        }

		/// <summary>
		/// This flips on the saved value, default 1, not on the Volume's enabled state. The label
		/// and the preference change even when no Volume was found.
		/// </summary>
		public void CameraEffects()
		{
			if (PlayerPrefs.GetInt("CameraEffects", 1) == 0){
				PlayerPrefs.SetInt("CameraEffects", 1);
				cameraeffectstext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
				if(volume) volume.enabled = true;
            }
			else {
				PlayerPrefs.SetInt("CameraEffects", 0);
				cameraeffectstext.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
				if(volume) volume.enabled = false;
			}
		}

		/// <summary>
		/// The preference is saved first, so it changes even when the profile lacks a Tonemapping
		/// override. In that case the label is not updated.
		/// </summary>
		public void Tonemapping(bool value){
			PlayerPrefs.SetInt("Tonemapping", (value == true) ? 1 : 0);
			Tonemapping ctTemp;
			if(volumeProfile && volumeProfile.TryGet<Tonemapping>(out ctTemp)){
				ctTemp.active = value;
				tonemappingToggle.GetComponentInChildren<TextMeshProUGUI>().text = (value == true) ? LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON") : LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
			}
		}

		/// <summary>
		/// This works the same way as Tonemapping, for the MotionBlur override.
		/// </summary>
		public void MotionBlur(bool value){
			PlayerPrefs.SetInt("MotionBlur", (value == true) ? 1 : 0);
			MotionBlur mbTemp;
			if(volumeProfile && volumeProfile.TryGet<MotionBlur>(out mbTemp)){
				mbTemp.active = value;
				motionBlurToggle.GetComponentInChildren<TextMeshProUGUI>().text = (value == true) ? LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON") : LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
			}
		}

		/// <summary>
		/// This flips on the saved value. Turning fog on sets the far clip planes to 200, and
		/// turning it off sets them to 1200; both only apply when a HeightFogGlobal was found in
		/// Start.
		/// </summary>
		public void Fog()
		{
			if (PlayerPrefs.GetInt("Fog", 1) == 0){
				PlayerPrefs.SetInt("Fog", 1);
				fogText.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON");
				if(heightFogGlobal) {
					heightFogGlobal.enabled = true;
                    Camera.main.farClipPlane = 200f;
					if(GameObject.Find("Car Camera")) GameObject.Find("Car Camera").GetComponent<Camera>().farClipPlane = 200;
				}
            }
			else {
				PlayerPrefs.SetInt("Fog", 0);
				fogText.GetComponent<TMP_Text>().text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
				if(heightFogGlobal) {
					heightFogGlobal.enabled = false;
					Camera.main.farClipPlane = 1200f;
					if(GameObject.Find("Car Camera")) GameObject.Find("Car Camera").GetComponent<Camera>().farClipPlane = 1200;
				}
			}
		}

		/// <summary>
		/// index follows AvailableLocales order, as built in Start. Setting SelectedLocale raises
		/// OnSelectedLocaleChanged, which runs OnLanguageChanged to relabel everything.
		/// </summary>
		public void Language(int index)
		{
			LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[index];
		}

		/// <summary>
		/// The new state is shown and then saved as 1 or 0. Start reads it back with an unsaved
		/// default of off.
		/// </summary>
		public void OnTwitchIntegration() {
			twitchActive = !twitchActive;
			twitchIntegrationText.text = twitchActive ? LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "ON") : LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "OFF");
			PlayerPrefs.SetInt("TwitchActive", twitchActive ? 1 : 0);
		}
		/// <summary>
		/// The value is stored as typed; nothing here trims or checks it.
		/// </summary>
		public void OnOAuth(string value) {
			oauth = value;
			PlayerPrefs.SetString("OAuth", value);
		}
		public void OnNick(string value) {
			nick = value;
			PlayerPrefs.SetString("Nick", value);
		}
		public void OnChannel(string value) {
			channel = value;
			PlayerPrefs.SetString("Channel", value);
		}
	}
}
