using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

// LOADING MANAGER
public class LoadManager : MonoBehaviour
{
    #region Public Static
    /*
     * This is a singleton instance of the loading manager.
     */
    public static LoadManager instance;
    #endregion Public Static
    #region Exposed Fields
    // Main Loading Settings
    public Canvas loadingMenu;

    /// <summary>
    /// Enabled together with the canvas so the loading screen blocks clicks only while it is shown.
    /// </summary>
    public GraphicRaycaster graphicRaycaster;

    [Tooltip("The loading bar Slider UI element in the Loading Screen")]
    public Slider loadingBar;

    public TMP_Text loadPromptText;

    public KeyCode userPromptKey;

    [Header("LOADING SCREEN")]
    [Tooltip("If this is true, the loaded scene won't load until receiving user input")]
    public bool waitForInput = true;
    #endregion Exposed Fields
    #region Unity Functions
    /*
     * Start is called before the first frame update.
     * The manager creates a singleton, or destroy itself if there is already another instance.
     */
    private void Start()
    {
        // The first instance survives scene loads. Later copies, such as the one in a reloaded
        // scene, destroy themselves.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(this);
    }
    #endregion Unity Functions
    #region Public Functions
    /*
     * Load a passed scene asynchronously, in addition to opening the loading screen while the load begins
     * 
     * Params:
     *  - sceneName: the name of the new scene to load
     */
    public void Load(string sceneName)
    {
        StartCoroutine(LoadAsynchronously(sceneName));
    }
    #endregion Public Functions
    #region Public Functions - Async
    /*
     * Load the new scene using an Async Operation. This allows us to have control over the load,
     * to wait for user input, close the load screen and display the next scene once it's truly ready, etc.
     * 
     * Returns: Iterator for enumerator, allows this to be a coroutine
     */
    IEnumerator LoadAsynchronously(string sceneName)
    {
        // Set the loading bar value to 0
        loadingBar.value = 0;

        loadingMenu.enabled = true;
        graphicRaycaster.enabled = true;

        // Wait for game to register new load screen assets
        yield return new WaitForSecondsRealtime(1f);

        // Create the operation object with our desired scene to load
        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);

        // With activation held back, progress stops at 0.9 and isDone stays false until activation
        // is allowed.
        operation.allowSceneActivation = false;

        // Until the operation object is done, run this loop
        while (!operation.isDone)
        {
            // Update the loading bar to operation.progress / 0.95
            float progress = Mathf.Clamp01(operation.progress / 0.95f);
            // Because progress stops at 0.9, this bar peaks near 0.947. For example, 0.9 / 0.95 is
            // about 0.947, so the prompt branch sets it to 1.
            loadingBar.value = progress;

            // If operation.progress is above 0.9 and waitForInput is true, display the message to press a key to continue using the user prompt key
            if (operation.progress >= 0.9f && waitForInput)
            {
                loadPromptText.text = "Press " + userPromptKey.ToString().ToUpper() + " to continue";

                // If this is the case, set loading bar position to full
                loadingBar.value = 1;

                // When the desired key is pressed, set the new scene to active
                if (Input.GetKeyDown(userPromptKey))
                {
                    // Input is polled once per loop pass, so a key press is caught only on frames
                    // where this branch runs.
                    operation.allowSceneActivation = true;
                }
            }
            //If operation.progress is above 0.9 and waitForInput is false, simply set the new scene to active
            else if (operation.progress >= 0.9f && !waitForInput)
            {
                operation.allowSceneActivation = true;
            }

            // Wait until the next frame to run the loop again
            yield return new WaitForEndOfFrame();
        }

        // Realtime waits are used so the sequence still runs when the time scale is 0, for example
        // if the menu pause is active.
        yield return new WaitForSecondsRealtime(5f);

        FadeController.Instance.FadeOut(1f);

        yield return new WaitForSecondsRealtime(2f);

        // The loading canvas is hidden while the screen is faded out, so the switch is not
        // visible.
        loadingMenu.enabled = false;
        graphicRaycaster.enabled = false;

        FadeController.Instance.FadeIn(1f);
    }
    #endregion Public Functions - Coroutines
}
