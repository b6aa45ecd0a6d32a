/*
 * Plays the clips in audioClips in a repeating order from a single persistent player. While a menu
 * exists, the next clip starts as soon as one ends; otherwise each clip is followed by 300 s of
 * silence. Stop fades the music out and resumes after a longer pause.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    public static MusicPlayer instance;
    public AudioClip[] audioClips;
    AudioSource audioSource;
    float waitTimer = 300;

    void Start()
    {
        // Only the first player survives scene loads; later copies switch off, so their Update
        // does not run this frame, and destroy themselves.
        if (instance)
        {
            enabled = false;
            Destroy(gameObject);
            return;
        }
        else
        {
            instance = this;
        }

        DontDestroyOnLoad(gameObject);

        audioSource = GetComponent<AudioSource>();
        Next();
    }

    void Update()
    {
        if (!audioSource.isPlaying)
        {
            // MenuManager.instance reads as false once its menu object is destroyed, so the silent
            // countdown only runs away from the menu.
            if (waitTimer > 0 && !MenuManager.instance)
            {
                waitTimer -= Time.deltaTime;
            }
            else
            {
                waitTimer = 300f;
                Next();
            }
        }
    }

    public void Stop()
    {
        StartCoroutine(StopSlowly());
    }

    /// <summary>
    /// Fades from 1 to 0 at 0.1 per second (about 10 s) and stops the clip. It then sets a 600 s
    /// pause and restores full volume over about 1 s, so the next clip starts at full volume.
    /// </summary>
    IEnumerator StopSlowly()
    {
        float t = 1;
        while (t > 0)
        {
            t -= Time.deltaTime * 0.1f;
            audioSource.volume = t;
            yield return new WaitForEndOfFrame();
        }

        waitTimer = 600f;

        audioSource.Stop();

        t = 0;
        while (t < 1)
        {
            t += Time.deltaTime;
            audioSource.volume = t;
            yield return new WaitForEndOfFrame();
        }
    }

    int index;
    /// <summary>
    /// Plays the clip at index, then advances and wraps to 0 after the last one.
    /// </summary>
    void Next()
    {
        audioSource.clip = audioClips[index];
        audioSource.Play();
        index += 1;

        if (index >= audioClips.Length)
        {
            index = 0;
        }
    }
}
