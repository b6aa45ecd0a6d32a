using UnityEngine;
using Group3d.Notifications;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Measures frame rate once after startup and picks a quality level; afterwards only nudges the
/// player to lower quality when frames stay low.
/// </summary>
public class PerformanceCalculator : MonoBehaviour
{
    bool calculated = false;
    int frameCount = 0;
    float dt = 0f;
    float fps = 0f;
    float calculateTimer = 0f;
    float lastNotifyTime = 0f;
    float waitTime = 5f;
    float updateRate = 4f;
    // Start is called before the first frame update
    void Start()
    {
        // A saved "QualityLevel" key means quality was already chosen on an earlier run, so
        // auto-tuning is skipped and only the low-fps hint remains.
        if (PlayerPrefs.HasKey("QualityLevel"))
        {
            calculated = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Skips the first 5 seconds so loading hitches do not count toward the measured frame
        // rate.
        if (waitTime > 0f)
        {
            waitTime -= Time.deltaTime;
            return;
        }
        frameCount++;
        dt += Time.deltaTime;
        // The fps sample refreshes 4 times a second; the frame count and the time both restart,
        // so each sample divides the frames of one window by that window's time.
        if (dt > 1f / updateRate)
        {
            fps = frameCount / dt;
            frameCount = 0;
            dt = 0f;
        }
        calculateTimer += Time.deltaTime;
        if (calculateTimer > 10f)
        {
            calculateTimer = 0f;
            if (!calculated)
            {
                SetQuality();
            }
            else
            {
                // Hint fires only below 40 fps, when not already on level 0, and at most once
                // every 1200 seconds.
                if (fps < 40f && QualitySettings.GetQualityLevel() > 0 && Time.time > lastNotifyTime + 600f * 2f)
                {
                    lastNotifyTime = Time.time;
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Try Lowering Quality Settings"));
                }
            }
        }
    }

    /// <summary>
    /// Between 60 and 80 fps the quality level is left unchanged but still marked as calculated, so
    /// tuning never repeats this session.
    /// </summary>
    void SetQuality()
    {
        if (fps > 80f)
        {
            QualitySettings.SetQualityLevel(2);
            PlayerPrefs.SetInt("QualityLevel", 2);
            // Errors from a missing main camera are swallowed so the quality choice and saved key
            // still apply.
            try
            {
                UniversalAdditionalCameraData data;
                if (Camera.main.TryGetComponent<UniversalAdditionalCameraData>(out data))
                {
                    data.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
                }
            }
            catch { }
        }

        else if (fps < 60f)
        {
            QualitySettings.SetQualityLevel(0);
            PlayerPrefs.SetInt("QualityLevel", 0);
            try
            {
                UniversalAdditionalCameraData data;
                if (Camera.main.TryGetComponent<UniversalAdditionalCameraData>(out data))
                {
                    data.antialiasing = AntialiasingMode.None;
                }
            }
            catch { }
        }
        calculated = true;
    }
}
