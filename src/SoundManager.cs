/*
 * Plays sound effects chosen by category and crossfades the ambient loop between day and night
 * clips. Awake publishes the component as the static instance, and Start hooks the save-load
 * event. The sky manager's day and night events are wired to the ambient fade only after a load.
 * Category lookups use the first sounds entry with that category and at least one clip, then pick
 * one of its clips at random.
 */
using System;
using System.Collections;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    [Serializable]
    public enum SoundType
    {
        Upgrade,
        Repair,
        HonkShort,
        HonkLong,
        Footstep,
        FuelCarComplete,
        CameraShoot,
        CarDoorOpen,
        CarDoorClose,
        CashRegisterScan,
        DoorOpen,
        DoorClose,
        Mail,
        ReputationLevelUp,
        UIClick,
        Screw,
        EquipmentDrop,
        Bill,
        Bus,
        ConvertToTrash,
        Throw,
        TrashCarInteract,
        Purchase,
        Eat,
        Drink,
        OnOrderArrive,
        NewRecord,
        EnteredTrashCan,
        ToiletFlush,
        HandDryer,
        HandWash,
        Jump,
        Land,
        CargoMan,
        Pick,
        Drop,
        Alarm,
        Police,
        PoliceFoundDrug,
        Place,
        Haha,
        NewEvent,
        CallTrashCar,
        Order,
        CarSaleStatusChanged,
        DetailedTutorialShowUp,
        StartEngine,
        Siren,
        ComputerStartup,
        BusPanelOpen,
        Portal,
        Break,
        AddItem,
        RemoveItem,
        Cleaning,
        Sleeping,
        CaseOpenNormal,
        CaseOpenBig,
        CaseStart,
        BlackjackStart,
        BlackjackWin,
        CashRegisterComplete,
        BlackjackPlayCard,
        SelectedGroceries,
        Crash,
        CoolerClose,
        CoolerOpen,
        Plunging,
        Meow,
        Warn,
        Love,
        TakeHit,
        Explode
    }

    [Serializable]
    public class Sound
    {
        public string name;
        public SoundType soundType;
        public AudioClip[] clips;
    }

    public static SoundManager instance;

    public Sound[] sounds;
    public AudioSource audioSource;
    public AudioSource interactionAudioSource;
    public AudioSource ambianceAudioSource;
    public AudioClip dayAmbient;
    public AudioClip nightAmbient;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        SaveManager.OnLoad += OnLoad;
    }

    private void OnDestroy()
    {
        SaveManager.OnLoad -= OnLoad;
    }

    /// <summary>
    /// Runs on each save load, and it is the only place the sky manager is reached, so ambient
    /// switching starts after a load.
    /// </summary>
    private void OnLoad()
    {
        EnviroSkyMgr.instance.OnDayTime += OnAmbianceChange;
        EnviroSkyMgr.instance.OnNightTime += OnAmbianceChange;
    }

    private void OnAmbianceChange()
    {
        try
        {
            // The transform test is false once this object is destroyed, so no fade starts then,
            // and any exception from starting it is discarded.
            if (transform)
                StartCoroutine(ChangeAmbiance());
        }
        catch
        {
        }
    }

    private IEnumerator ChangeAmbiance()
    {
        // The fade-out always begins from full volume, whatever the source was at, and lasts two
        // seconds at 0.5 per second; the fade-in below takes one second.
        var volume = 1f;
        while (volume > 0f)
        {
            volume -= Time.deltaTime * 0.5f;
            ambianceAudioSource.volume = volume;
            yield return new WaitForEndOfFrame();
        }

        // The clip follows the sky state at the end of the fade-out, not the state at the moment
        // the event was raised.
        ambianceAudioSource.clip = EnviroSkyMgr.instance.IsNight() ? nightAmbient : dayAmbient;
        ambianceAudioSource.Play();
        volume = 0f;
        while (volume < 1f)
        {
            volume += Time.deltaTime;
            ambianceAudioSource.volume = volume;
            yield return new WaitForEndOfFrame();
        }
    }

    public void PlaySound(SoundType type, float volumeScale = 1f)
    {
        // An unknown category, or entries whose clips are all empty, play nothing; integer
        // Random.Range excludes its upper bound, so every picked index is valid.
        for (var i = 0; i < sounds.Length; i++)
            if (sounds[i].soundType == type && sounds[i].clips.Length != 0)
            {
                audioSource.PlayOneShot(sounds[i].clips [UnityEngine.Random.Range(0, sounds[i].clips.Length)],
                    volumeScale);
                break;
            }
    }

    public void PlaySound(SoundType type, Vector3 point, float volumeScale = 1f)
    {
        // Sounds more than 50 units from the main camera are dropped before any lookup.
        if (Vector3.Distance(point, Camera.main.transform.position) > 50f)
            return;
        for (var i = 0; i < sounds.Length; i++)
            if (sounds[i].soundType == type && sounds[i].clips.Length != 0)
            {
                var sfxVolume = PlayerPrefs.GetFloat("SFXVolume", 0f);
                // The stored level is read on a -80 to 0 scale, defaulting to 0 (full), and mapped
                // to 0..1; for example -20 gives 0.75, and with volumeScale 0.5 that becomes
                // 0.375.
                var volume = Mathf.InverseLerp(-80f, 0f, sfxVolume) * volumeScale;
                AudioSource.PlayClipAtPoint(
                    sounds[i].clips [UnityEngine.Random.Range(0, sounds[i].clips.Length)],
                    point, volume);
                break;
            }
    }

    public static void PlaySound(AudioClip clip, Vector3 point, float volumeScale = 1f)
    {
        if (Vector3.Distance(point, Camera.main.transform.position) > 50f)
            return;
        var sfxVolume = PlayerPrefs.GetFloat("SFXVolume", 0f);
        var volume = Mathf.InverseLerp(-80f, 0f, sfxVolume) * volumeScale;
        AudioSource.PlayClipAtPoint(clip, point, volume);
    }
}
