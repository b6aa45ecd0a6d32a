/*
 * Plays YouTube videos on in-world television sets. Every set registers in a shared static list.
 * current is the set last opened through the television panel, and sync, when set, is the set
 * whose url the others follow. Every 60 frames each set stops playback while an electric bill
 * exists, and otherwise leaves only the nearest playing set near the camera unmuted.
 */
using Group3d.Notifications;
using SUPERCharacter;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Video;
using YoutubePlayer;

public class Television : MonoBehaviour, IInteractable
{
    public static List<Television> televisions = new List<Television>();
    public static Television current;
    public static Television sync;
    public VideoPlayer videoPlayer;
    public AudioSource audioSource;
    public string url;

    /// <summary>
    /// Returns the closest playing set strictly nearer than tolerance, or null; sets that are not
    /// playing are skipped.
    /// </summary>
    public static Television GetNearest(Vector3 p, float tolerance)
    {
        float distance = tolerance;
        Television nearest = null;

        for (int i = 0; i < televisions.Count; i++)
        {
            Television television = televisions[i];
            if (television.videoPlayer.isPlaying)
            {
                float d = Vector3.Distance(p, television.transform.position);
                if (d < distance)
                {
                    nearest = television;
                    distance = d;
                }
            }
        }

        return nearest;
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return enabled;
    }

    public void Interact()
    {
        current = this;
        UIManager.instance.televisionPanelObject.SetActive(true);
    }

    public void Show()
    {
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Use"), InteractKey().ToString());

        if (IsInvoking("Hide")) CancelInvoke("Hide");
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    void Start()
    {
        videoPlayer = GetComponent<VideoPlayer>();
        // Routes audio track 0 to this object's AudioSource, so the mute and volume controls act
        // on the video's sound.
        videoPlayer.SetTargetAudioSource(0, GetComponent<AudioSource>());
        audioSource = GetComponent<AudioSource>();

        televisions.Add(this);

        // A set created while a sync source exists starts on the source's url.
        if (current && sync)
        {
            Play(sync.url);
        }
    }

    void Update()
    {
        if (Time.frameCount % 60 == 0)
        {
            if (videoPlayer.isPlaying && BillsManager.instance.HasElectricBill())
            {
                videoPlayer.Stop();
                return;
            }

            // Only one set is audible: the nearest playing one within 40 units of the main camera.
            // All others, including stopped ones, are muted.
            var cNearest = Television.GetNearest(Camera.main.transform.position, 40f);

            if (this == cNearest)
            {
                if (audioSource.mute) audioSource.mute = false;
            }
            else
            {
                if (!audioSource.mute) audioSource.mute = true;
            }
        }
    }

    private void OnDestroy()
    {
        televisions.Remove(this);
    }

    public void Play(string videoUrl)
    {
        // An empty url acts as a stop request.
        if (videoUrl.Length <= 0)
        {
            videoPlayer.Stop();
        }
        else
        {
            Notifications.Send("Loading", NotificationType.Info);
            // Called without waiting, so Play returns before the video starts.
            PlayAsync(videoUrl);
        }
        
    }

    private async void PlayAsync(string videoUrl)
    {
        await videoPlayer.PlayYoutubeVideoAsync(videoUrl);
    }
}
