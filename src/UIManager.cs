/*
 * Runs the game's per-frame UI switching from one scene-wide instance. Update handles the debug,
 * Escape and Tab keys, then calls UIVisual, which eases HUD elements by distance to the nearest
 * station. It then picks which of the two canvases is shown and whether the player mouse is
 * locked. Finally it drives night eye blinks and the coffee-driven screen effects in the shared
 * VolumeProfile. Many branches only read whether panel objects are active, so opening a panel
 * elsewhere is enough to switch canvases and free the cursor on the next frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EasyBuildSystem.Packages.Addons.CircularBuildingMenu;
using GleyTrafficSystem;
using MTAssets.EasyMinimapSystem;
using Group3d.Notifications;
using SUPERCharacter;
using TMPro;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. If several UIManagers exist, the last one to wake overwrites it.
    /// </summary>
    public static UIManager instance;
    
    public GameObject menuObject;
    
    public TextMeshProUGUI interactText;
    public TextMeshProUGUI secondInteractText;
    public TextMeshProUGUI thirdInteractionText;
    public TextMeshProUGUI fourthInteractionText;

    public TextMeshProUGUI dirtyText;
    
    public TextMeshProUGUI currentEventName;
    
    public TextMeshProUGUI lastSaveText;
    
    public TextMeshProUGUI durabilityText;
    
    public DialoguePanelUI dialoguePanelUI;

    public CanvasGroup crosshairCanvasGroup;
    
    public CanvasGroup staminaCanvasGroup;
    
    public CanvasGroup fuelCanvasGroup;
    
    public CanvasGroup smellCanvasGroup;
    
    public CanvasGroup tutorialCanvasGroup;
    
    public CanvasGroup currentEventCanvasGroup;
    
    public CanvasGroup stationDirtyCanvasGroup;
    
    public CanvasGroup pressToDropCanvasGroup;
    
    public CanvasGroup pressToThrowCanvasGroup;
    
    public CanvasGroup pressToLookCanvasGroup;
    
    public CanvasGroup minimapRendererCanvasGroup;
    
    public Animator tutorialAnimator;

    public Slider hpSlider;

    public Slider foodSlider;

    public Slider waterSlider;
    
    public Slider staminaSlider;
    
    public Slider fuelSlider;

    public Slider interactionSlider;

    public Slider sexTimeSlider;

    public Slider sexPressureSlider;

    public Slider smellSlider;
    
    public Slider stationDirtySlider;
    
    public Tablet tablet;

    public Canvas playerCanvas;
    
    public Canvas gameCanvas;

    public UICircularBuildingMenu uICircularBuildingMenu;

    public GameObject busStationPanelObject;
    
    public GameObject stationSignEditPanelObject;

    public GameObject sexPanel;
    
    public GameObject adminPanel;
    
    public GameObject equipmentInventoryPanelObject;
    
    public GameObject televisionPanelObject;

    public PokerUIPanel pokerPanel;
    
    public VehicleDashboardUI vehicleDashboardUI;
    
    public TextMeshProUGUI tutorialNameText;
    
    public GameObject detailedTutorialPanelObject;
    
    public TextMeshProUGUI detailedTutorialNameText;
    
    public TextMeshProUGUI detailedTutorialDescriptionText;
    
    public Image detailedTutorialImage;

    public ShelfPanel shelfPanel;
    
    public EyeBlink eyeBlink;
    
    public SignEditPanel signEditPanel;

    public bool canEyeBlink = true;
    
    /// <summary>
    /// Starts at 0, so the first night blink can trigger once Time.time passes 60 seconds.
    /// </summary>
    float lastEyeBlinkTime;
    
    public VolumeProfile volume;
    
    public GameObject upgradeUIObject;
    
    public Transform upgradeContent;

    private void Awake()
    {
        instance = this;

        playerCanvas.enabled = true;
        gameCanvas.enabled = false;
    }

    IEnumerator Start()
    {
        menuObject.SetActive(true);
        // This wait uses real time, so the menu still hides after one second when Time.timeScale
        // is 0.
        yield return new WaitForSecondsRealtime(1);
        
        menuObject.SetActive(false);
        
        Extents.Clear(upgradeContent);
    }

    public Camera UICamera;
    
    // Répondalbe de tous les effets visuels pour l'UI
    private void UIVisual()
    {
        // Searched every frame from the main camera's position. The result is stored in the public
        // nearestStation field and chooses the branch below.
        nearestStation = StationManager.GetNearest(Camera.main.transform.position, 65);

        if (nearestStation)
        {
            TutorialManager.instance.Complete(TutorialType.ReachToStation);
            
            
            if (EventManager.instance.IsEventActive())
            {
                // Lerp with Time.deltaTime * 4 closes a fraction of the remaining gap each frame.
                // At 60 fps that is about 6.7%, so the alpha approaches its target smoothly
                // instead of jumping.
                currentEventCanvasGroup.alpha =
                    Mathf.Lerp(currentEventCanvasGroup.alpha, 1, Time.deltaTime * 4);
            }
            else
            {
                currentEventCanvasGroup.alpha =
                    Mathf.Lerp(currentEventCanvasGroup.alpha, 0, Time.deltaTime * 4);
            }
            
            minimapRendererCanvasGroup.alpha = Mathf.Lerp(minimapRendererCanvasGroup.alpha , 0, Time.deltaTime * 5);

            // Once the alpha fades below 0.1, the minimap object is deactivated and the player's
            // MinimapCamera is disabled. The else branch turns both back on in the first frame no
            // station is found, and the fade-in then starts from the low alpha.
            if (minimapRendererCanvasGroup.alpha < 0.1f)
            {
                if (minimapRendererCanvasGroup.gameObject.activeSelf)
                {
                    minimapRendererCanvasGroup.gameObject.SetActive(false);
                    
                    
                    SUPERCharacterAIO.instance.GetComponent<MinimapCamera>().enabled = false;
                }
            }
            // Slides the station info block toward its second target while near a station, and
            // back toward the first target otherwise.
            stationInfosTransform.position =
                Vector3.Lerp(stationInfosTransform.position, stationInfosSecondTargetTransform.position, Time.deltaTime * 5);
        }
        else
        {   
            currentEventCanvasGroup.alpha =
                Mathf.Lerp(currentEventCanvasGroup.alpha, 0, Time.deltaTime * 4);
            minimapRendererCanvasGroup.alpha = Mathf.Lerp(minimapRendererCanvasGroup.alpha , 1, Time.deltaTime * 5);
            if (!minimapRendererCanvasGroup.gameObject.activeSelf)
            {
                minimapRendererCanvasGroup.gameObject.SetActive(true);
                
                SUPERCharacterAIO.instance.GetComponent<MinimapCamera>().enabled = true;
            }
            
            stationInfosTransform.position =
                Vector3.Lerp(stationInfosTransform.position, stationInfosFirstTargetTransform.position, Time.deltaTime * 5);
        }

        if (UICamera)
        {
            // The UI camera stays on while a non-negative equipment index is set or the tablet is
            // open, and is off otherwise. The enabled checks avoid setting it again every frame.
            if (PlayerEquipment.instance.current >= 0 || tablet.gameObject.activeSelf)
            {
                if (!UICamera.enabled)
                {
                    UICamera.enabled = true;
                }
            }
            else
            {
                if (UICamera.enabled)
                {
                    UICamera.enabled = false;
                }
            }
        }

        // The interaction sound plays only while the slider is more than 0.1 above its minimum.
        // With a minimum of 0, a value of 0.05 stops it and 0.2 starts it.
        if (interactionSlider.value > interactionSlider.minValue + 0.1f)
        {
            if (!SoundManager.instance.interactionAudioSource.isPlaying)
            {
                SoundManager.instance.interactionAudioSource.Play();
            }
        }
        else
        {
            if (SoundManager.instance.interactionAudioSource.isPlaying)
            {
                SoundManager.instance.interactionAudioSource.Stop();
            }
        }
    }

    void OnApplicationFocus(bool focus)
    {
        // When the window loses focus during play, the pause menu opens showing the minutes since
        // the last save. This is skipped while the menu is already open or the fade is not
        // finished.
        if (!focus && !menuObject.activeSelf && FadeController.Instance && FadeController.Instance.IsFinish)
        {
            // Seconds since the last save are divided by 60 and rounded, so 170 seconds gives
            // 2.83, shown as 3.
            var minutes = Mathf.RoundToInt((Time.fixedTime - SaveManager.instance.lastSaveTime) / 60);
            lastSaveText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Last Save"), minutes.ToString());
            menuObject.SetActive(true);
        }
    }

    private void Update()
    {
        // The admin panel toggle works only in development builds.
        if (Input.GetKeyDown(KeyCode.F1) && Debug.isDebugBuild)
        {
            adminPanel.SetActive(!adminPanel.activeSelf);
        }

        // While disableUI is set, both canvases are hidden unless the admin panel is open, and
        // Escape clears the flag. The early return skips panel handling, UIVisual, mouse locking
        // and screen effects for that frame.
        if (AdminPanel.disableUI)
        {
            
            if (adminPanel.activeSelf)
            {
                playerCanvas.enabled = false;
                gameCanvas.enabled = true;
            }
            else
            {
                playerCanvas.enabled = false;
                gameCanvas.enabled = false;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                AdminPanel.disableUI = false;
            }
            
            return;
        }
        
        if (Input.GetKeyDown(KeyCode.Escape))
        {   // Si l'esc a été appuillé

            // Escape closes one thing per press, in this priority order. Only when nothing listed
            // is open does it open the menu. Closing the menu relocks and hides the cursor.
            if (menuObject.activeSelf)
            {// Le menu est ouvert, ferme les
                menuObject.SetActive(false);
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            else if (busStationPanelObject.activeSelf)
            {
                busStationPanelObject.SetActive(false);
            }
            else if (tablet.gameObject.activeSelf)
            {
                tablet.gameObject.SetActive(false);
            }
            else if (shelfPanel.gameObject.activeSelf)
            {
                shelfPanel.gameObject.SetActive(false);
            }
            else if (televisionPanelObject.activeSelf)
            {
                televisionPanelObject.SetActive(false);
            }
            else if (ComputerPartMain.IsUsing)
            {
                ComputerPartMain.IsUsing.OnClose();
            }
            else
            {
                var minutes = Mathf.RoundToInt((Time.fixedTime - SaveManager.instance.lastSaveTime) / 60);
                lastSaveText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Last Save"), minutes.ToString());

                menuObject.SetActive(true);
            }
        }
        
        // Runs after the Escape handling, so a tablet closed this frame already affects the UI
        // camera check in UIVisual.
        UIVisual();

        // The menu hides both canvases. Any listed panel shows only gameCanvas. With none open,
        // the player HUD returns.
        if (menuObject.activeSelf) // Le menu est ouvert
        {
            playerCanvas.enabled = false;
            gameCanvas.enabled = false;
        }
        else if (dialoguePanelUI.gameObject.activeSelf 
                 || uICircularBuildingMenu.IsOpened /* Si le menu de bâtiment est ouvert*/ 
                 || busStationPanelObject.activeSelf 
                 || stationSignEditPanelObject.activeSelf // Si la panel est ouverte
                 || pokerPanel.gameObject.activeSelf
                 || detailedTutorialPanelObject.activeSelf
                 || sexPanel.activeSelf
                 || adminPanel.activeSelf
                 || shelfPanel.gameObject.activeSelf
                 || equipmentInventoryPanelObject.activeSelf
                 || televisionPanelObject.activeSelf
                 || signEditPanel.gameObject.activeSelf)
        {
            playerCanvas.enabled = false;
            gameCanvas.enabled = true;
        }
        else
        {// Aucune menu n'est ouvert, active l'UI
            playerCanvas.enabled = true;
            gameCanvas.enabled = false;
        }
        
        // This list differs from the canvas list above. It adds the full-screen map, cash register
        // use and repair use, so those states free the cursor without switching canvases. Any
        // match also hides the crosshair at once instead of fading it.
        if (menuObject.activeSelf
            || dialoguePanelUI.gameObject.activeSelf
            || GameController.instance.fullScreenMapObj.activeSelf
            || CashRegister.IsUsing
            || uICircularBuildingMenu.IsOpened /* Si le menu de bâtiment est ouvert*/ 
            || busStationPanelObject.activeSelf 
            || stationSignEditPanelObject.activeSelf // Si la panel est ouverte
            || pokerPanel.gameObject.activeSelf
            || detailedTutorialPanelObject.activeSelf
            || adminPanel.activeSelf
            || shelfPanel.gameObject.activeSelf
            || equipmentInventoryPanelObject.activeSelf
            || Repairable.IsUsing
            || sexPanel.activeSelf 
            || televisionPanelObject.activeSelf 
            || signEditPanel.gameObject.activeSelf) // Si unes menu est ouvert
        {   // Disable look movement on player
            SUPERCharacterAIO.instance.lockAndHideMouse = false;
            crosshairCanvasGroup.alpha = 0;
        }
        else if (tablet.gameObject.activeSelf || ComputerPartMain.IsUsing) // Si la tablette est utilisé
        {
            // With the tablet or a computer in use, mouse look is locked only while the right
            // mouse button is held and CameraUI is active in the hierarchy.
            SUPERCharacterAIO.instance.lockAndHideMouse = CameraUI.instance && CameraUI.instance.gameObject.activeInHierarchy && Input.GetKey(KeyCode.Mouse1);
            crosshairCanvasGroup.alpha = 0;
            
            // Tab backs out one level: an open tablet panel first, then the computer, and only
            // then the tablet itself.
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                if (TabletPanel.instance.AnyPanelOpened())
                {
                    TabletPanel.instance.Back();
                }
                else if (ComputerPartMain.IsUsing)
                {
                    ComputerPartMain.IsUsing.OnClose();
                }
                else
                {
                    tablet.gameObject.SetActive(false);
                }
            }
        }
        else if (vehicleDashboardUI.gameObject.activeSelf)
        {
            SUPERCharacterAIO.instance.lockAndHideMouse = true;
            crosshairCanvasGroup.alpha = 0;
        }
        else
        {// Le menu n'est pas ouvert
            SUPERCharacterAIO.instance.lockAndHideMouse = true;
            // The crosshair fades back in rather than snapping, because the branches above set it
            // straight to 0.
            crosshairCanvasGroup.alpha = Mathf.Lerp(crosshairCanvasGroup.alpha , 1, Time.deltaTime * 2);
            
            // Tab opens the tablet only when neither CameraFollow nor ClampedCamera is enabled.
            if (Input.GetKeyDown(KeyCode.Tab) 
                && !CameraFollow.instance.enabled
                && !ClampedCamera.instance.enabled)
            {
                tablet.gameObject.SetActive(true);
                
                SoundManager.instance.PlaySound(SoundManager.SoundType.ComputerStartup, 0.6f);
            }
        }

        // At night, the eye blink object is activated at most once every 60 seconds. This happens
        // only while StationManager.GetNearest with 200 finds a station around the player.
        if (EnviroSky.instance.isNight && canEyeBlink)
        {
            if (StationManager.GetNearest(SUPERCharacterAIO.instance.transform.position, 200))
            {
                if (Time.time > lastEyeBlinkTime + 60)
                {
                    lastEyeBlinkTime = Time.time;
                    eyeBlink.gameObject.SetActive(true);
                }
            }
        }

        // drunkAmount counts down in scaled seconds, so a value of 10 keeps the effect building
        // for about 10 seconds. Meanwhile drunk eases toward 1, and afterward back toward 0. Lerp
        // keeps drunk between 0 and 1.
        if (Coffee.drunkAmount > 0)
        {
            Coffee.drunkAmount -= Time.deltaTime;
            drunk = Mathf.Lerp(drunk, 1, Time.deltaTime * 0.5f);
        }
        else
        {
            drunk = Mathf.Lerp(drunk, 0, Time.deltaTime * 0.5f);
        }
        
        // Effects are written into the shared profile each frame, and any missing override is
        // skipped. Motion blur never drops below 0.15, chromatic aberration follows drunk, and the
        // vignette is 0.6 of drunk. So drunk at 0.5 gives blur 0.5, aberration 0.5 and vignette
        // 0.3.
        if (volume.TryGet<MotionBlur>(out var motionBlur))
        {
            motionBlur.intensity.value = Mathf.Max(drunk, .15f);
        }

        if (volume.TryGet<ChromaticAberration>(out var chromaticAberration))
        {
            chromaticAberration.intensity.value = drunk;
        }

        if (volume.TryGet<Vignette>(out var vignette))
        {
            vignette.intensity.value = drunk * 0.6f;
        }
    }

    float drunk;

    /// <summary>
    /// Initialize runs before activation so the panel is already filled when it shows. Update then
    /// sees it active, switches to gameCanvas and frees the cursor.
    /// </summary>
    public void OnDialogue(Dialogue dialogue)
    {
        dialoguePanelUI.Initialize(dialogue);
        dialoguePanelUI.gameObject.SetActive(true);
    }

    public void OnDialogueEnded()
    {
        
    }

    public void OnBuy(Seller seller)
    {
    }

    public void OnSell(Buyer buyer)
    {
    }

    public Transform stationInfosTransform;
    
    public Transform stationInfosFirstTargetTransform;
    
    public Transform stationInfosSecondTargetTransform;

    /// <summary>
    /// Overwritten on every UIVisual call, and false when no station is found.
    /// </summary>
    public StationManager nearestStation;
}
