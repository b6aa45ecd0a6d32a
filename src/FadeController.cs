using System.Collections;
using UnityEngine;

/// <summary>
/// Full-screen black fade over everything. FadeOut darkens the screen and FadeIn clears it, each
/// over the given seconds of unscaled time, so it also runs while the game is paused. IsFinish is
/// true once the screen is clear and no fade is running.
/// </summary>
public class FadeController : MonoBehaviour
{
    public static FadeController Instance;

    public CanvasGroup canvasGroup;

    Coroutine fading;

    public bool IsFinish
    {
        get { return fading == null && canvasGroup.alpha <= 0f; }
    }

    private void Awake()
    {
        Instance = this;
        if (!canvasGroup)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
        // The screen starts clear and lets clicks through.
        canvasGroup.alpha = 0f;
        canvasGroup.blocksRaycasts = false;
    }

    public void FadeOut(float seconds)
    {
        StartFade(1f, seconds);
    }

    public void FadeIn(float seconds)
    {
        StartFade(0f, seconds);
    }

    /// <summary>
    /// Stops any fade and clears the screen at once, for a fade that was left dark.
    /// </summary>
    public void ForceDisable()
    {
        if (fading != null)
        {
            StopCoroutine(fading);
            fading = null;
        }
        canvasGroup.alpha = 0f;
        canvasGroup.blocksRaycasts = false;
    }

    /// <summary>
    /// A new fade replaces the running one and starts from the current alpha.
    /// </summary>
    void StartFade(float target, float seconds)
    {
        if (fading != null)
        {
            StopCoroutine(fading);
            fading = null;
        }
        // No time given sets the screen at once.
        if (seconds <= 0f)
        {
            canvasGroup.alpha = target;
            canvasGroup.blocksRaycasts = target > 0f;
            return;
        }
        fading = StartCoroutine(Fade(target, seconds));
    }

    IEnumerator Fade(float target, float seconds)
    {
        // Clicks are blocked for the whole fade and stay blocked while the screen is dark.
        canvasGroup.blocksRaycasts = true;
        float start = canvasGroup.alpha;
        float t = 0f;
        while (t < seconds)
        {
            t += Time.unscaledDeltaTime;
            canvasGroup.alpha = Mathf.Lerp(start, target, t / seconds);
            yield return null;
        }
        canvasGroup.alpha = target;
        canvasGroup.blocksRaycasts = target > 0f;
        fading = null;
    }
}
