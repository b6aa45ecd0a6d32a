/*
 * Backs the television panel that edits Television.current. Opening it resets the url field and
 * shows the set's volume, its play state and whether it is the sync source. Each control then
 * changes that set, and when it is the sync source the same url or stop is pushed to every other
 * registered set. Starting playback is refused while an electric bill exists.
 */
using Group3d.Notifications;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class TelevisionEditPanel : MonoBehaviour
{
    public TMP_InputField tMP_InputField;
    public TextMeshProUGUI playOrStopText;
    public Slider volumeSlider;
    public Toggle syncToggle;

    void OnEnable()
    {
        tMP_InputField.SetTextWithoutNotify("");
        // The toggle is on when the set being edited is the sync source.
        syncToggle.SetIsOnWithoutNotify(Television.sync == Television.current);

        if (Television.current)
        {
            volumeSlider.SetValueWithoutNotify(Television.current.audioSource.volume);

            if (Television.current.videoPlayer.isPlaying)
            {
                playOrStopText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Stop");
            }
            else
            {
                playOrStopText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Start");
            }
        }
    }

    public void SetUrl(string url)
    {
        // While an electric bill exists nothing plays and the stored url stays unchanged.
        if (BillsManager.instance.HasElectricBill())
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Bill Exists"), NotificationType.Info);
            return;
        }

        if (Television.current)
        {
            Television.current.Play(url);
            // The url is stored so a later sync or a newly created set can reuse it.
            Television.current.url = url;

            playOrStopText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Stop");

            // Only the sync source fans its url out; changes to other sets stay local.
            if (Television.sync == Television.current)
            {
                foreach (var tel in Television.televisions)
                {
                    if (tel != Television.sync)
                    {
                        tel.Play(url);
                    }
                }
            }
        }
    }

    public void OnPlayOrStopClicked()
    {
        if (BillsManager.instance.HasElectricBill())
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Bill Exists"), NotificationType.Info);
            return;
        }

        if (Television.current)
        {
            if (Television.current.videoPlayer.isPlaying)
            {
                Television.current.videoPlayer.Stop();
                playOrStopText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Start");

                // Stopping the sync source also stops every other set.
                if (Television.sync == Television.current)
                {
                    foreach (var tel in Television.televisions)
                    {
                        if (tel != Television.sync)
                        {
                            tel.videoPlayer.Stop();
                        }
                    }
                }
            }
            else
            {
                // Play uses whatever is in the field, so an empty field, as right after opening,
                // stops the set instead.
                Television.current.Play(tMP_InputField.text);
                Television.current.url = tMP_InputField.text;
                playOrStopText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Stop");

                if (Television.sync == Television.current)
                {
                    foreach (var tel in Television.televisions)
                    {
                        if (tel != Television.sync)
                        {
                            tel.Play(tMP_InputField.text);
                        }
                    }
                }
            }
        }
    }

    public void OnVolumeChanged(float volume)
    {
        if (Television.current)
        {
            // Volume applies to this set's AudioSource only and is not passed on by sync.
            Television.current.audioSource.volume = volume;
        }    
    }

    public void OnSyncChanged(bool value)
    {
        if (!Television.current) return;

        // Turning sync off only clears the source; other sets keep whatever they are playing.
        Television.sync = value ? Television.current : null;

        if (value)
        {
            foreach (var tel in Television.televisions)
            {
                if (tel != Television.sync)
                {
                    if (value)
                    {
                        // Each other set plays the new source's stored url, which stops it if that
                        // url is empty.
                        tel.Play(Television.sync.url);
                    }
                    else
                    {
                        tel.Play(tel.url);
                    }
                }
            }
        }
    }
}
