/*
 * Station holds a name, a teleport target and three button sprites. On enable, the panel builds
 * one button per station. A click must pass a global 10-second cooldown, the tutorial
 * restrictions, an already-there distance check and a price check; it then charges the price,
 * starts the teleport on the player, and closes the panel. The teleport fades out, waits, moves
 * and turns the player with its CharacterController off, refreshes ropes and fades back in. A
 * right click also closes the panel.
 */
using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using Group3d.Notifications;
using SUPERCharacter;
using System.Collections;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.TextCore;
using UnityEngine.UI;

[System.Serializable]
public class Station
{
    /// <summary>
    /// Serves both as a localization key and, when compared with "Station" and "Home", as the
    /// tutorial gate.
    /// </summary>
    public string stationName;
    public Transform tpPositionReference;
    public Sprite icon;
    public Sprite hoverIcon;
    public Sprite clickIcon;
}
public class BusStationUIPanel : MonoBehaviour
{
    public Station[] stations;
    public GameObject uiObject;
    public Transform content;
    public int price = 10;

    /// <summary>
    /// Static, so the cooldown is shared by every panel instance and survives rebuilds.
    /// </summary>
    public static float lastInteractTime;

    private void OnEnable()
    {
        // The list is rebuilt on every enable, with previous entries cleared first.
        Extents.Clear(content);

        foreach (Station station in stations)
        {
            var stationObject = Instantiate(uiObject, content);

            stationObject.GetComponent<UIContent>().nameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", station.stationName);
            stationObject.GetComponent<UIContent>().descriptionText.text = price.ToString() + "$";
            stationObject.GetComponent<UIContent>().image.sprite = station.icon;
            SpriteState sp = new SpriteState();
            sp.pressedSprite = station.clickIcon;
            sp.selectedSprite = station.hoverIcon;
            // The disabled state reuses the normal icon, so a disabled button looks unchanged.
            sp.disabledSprite = station.icon;
            sp.highlightedSprite = station.hoverIcon;
            stationObject.GetComponent<Button>().spriteState = sp;


            stationObject.GetComponent<UIContent>().onClickEvent.AddListener(() =>
            {
                // Silently ignores clicks within 10 seconds of the last paid trip. A trip at t=30
                // blocks clicks until t=40.
                if (Time.time < lastInteractTime + 10)
                    return;

                if (!TutorialManager.instance.IsCompleted())
                {
                    // During either station tutorial step only the "Station" entry is allowed;
                    // during GoHome only "Home" is allowed.
                    if (TutorialManager.instance.IsActive(TutorialType.GoStation) || TutorialManager.instance.IsActive(TutorialType.ReachToStation))
                    {
                        if (station.stationName != "Station")
                        {
                            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need to complete tutorial first"));
                            return;
                        }
                    }
                    if (TutorialManager.instance.IsActive(TutorialType.GoHome))
                    {
                        if (station.stationName != "Home")
                        {
                            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need to complete tutorial first"));
                            return;
                        }
                    }
                }

                SoundManager.instance.PlaySound(SoundManager.SoundType.UIClick);
                // A target closer than 10 units counts as already there, and no money is charged.
                if (Vector3.Distance(station.tpPositionReference.position, SUPERCharacterAIO.instance.transform.position) < 10)
                {
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You're Already There"));
                    return;
                }

                if (MoneyUI.instance.targetCount >= price)
                {
                    MoneyUI.instance.targetCount -= price;
                    // The cooldown starts only when a trip is paid for.
                    lastInteractTime = Time.time;
                    // Runs on the player object, so the teleport continues after this panel is
                    // deactivated below.
                    SUPERCharacterAIO.instance.StartCoroutine(Teleporting(station.tpPositionReference));

                    if (station.stationName == "Home")
                        TutorialManager.instance.Complete(TutorialType.GoHome);
                }
                else
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"));

                // Reached after the price check, so the panel closes whether the trip was paid for
                // or refused for lack of money.
                UIManager.instance.busStationPanelObject.SetActive(false);
            });

            // Only the first matching branch runs, marking this entry with the active tutorial
            // step's feedback.
            if (TutorialManager.instance.IsActive(TutorialType.GoHome) && station.stationName == "Home")
            {
                stationObject.GetComponent<TabletTutorialFeedback>().tutorialType.Add(TutorialType.GoHome);
                stationObject.GetComponent<TabletTutorialFeedback>().enabled = true;
            }
            else if (TutorialManager.instance.IsActive(TutorialType.GoStation) && station.stationName == "Station")
            {
                stationObject.GetComponent<TabletTutorialFeedback>().tutorialType.Add(TutorialType.GoStation);
                stationObject.GetComponent<TabletTutorialFeedback>().enabled = true;
            }
            else if (TutorialManager.instance.IsActive(TutorialType.ReachToStation) && station.stationName == "Station")
            {
                stationObject.GetComponent<TabletTutorialFeedback>().tutorialType.Add(TutorialType.ReachToStation);
                stationObject.GetComponent<TabletTutorialFeedback>().enabled = true;
            }
        }
        SoundManager.instance.PlaySound(SoundManager.SoundType.BusPanelOpen, 0.5f);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Mouse1))
        {
            UIManager.instance.busStationPanelObject.SetActive(false);
        }
    }

    IEnumerator Teleporting(Transform target)
    {
        if(FadeController.Instance)
            FadeController.Instance.FadeOut(1f);
        SoundManager.instance.PlaySound(SoundManager.SoundType.Bus, 0.5f);

        // A realtime wait, so Time.timeScale does not affect it.
        yield return new WaitForSecondsRealtime(7.5f);

        // An enabled CharacterController can override direct position changes, so it stays off
        // while the transform is set.
        SUPERCharacterAIO.instance.GetComponent<CharacterController>().enabled = false;

        // The player lands one unit above the reference position.
        SUPERCharacterAIO.instance.transform.position = target.position + Vector3.up;
        // Keeps only the yaw, so the player stands upright and faces the target's heading.
        Vector3 targetRot = target.eulerAngles;
        targetRot.x = 0;
        targetRot.z = 0;
        SUPERCharacterAIO.instance.transform.eulerAngles = targetRot;
        // Syncs the camera's stored target rotation so it matches the new facing.
        Demo_FirstPersonCamera.instance.m_CharacterTargetRot = SUPERCharacterAIO.instance.transform.rotation;

        SUPERCharacterAIO.instance.GetComponent<CharacterController>().enabled = true;

        yield return new WaitForSecondsRealtime(0.6f);

        // Stamps every rope's forceRefreshTimer with the current time. Any exception here is
        // swallowed, so the fade-in below still runs.
        try
        {
            var ropes = FindObjectsOfType<Rope.RopeController>();
            foreach (var rope in ropes)
                rope.forceRefreshTimer = Time.time;
        }
        catch
        {

        }

        if (FadeController.Instance)
            FadeController.Instance.FadeIn(1f);
    }
}
