/*
 * Lists the workers at the station nearest the player and offers up to six workers to hire,
 * rebuilding both lists in Refresh on every open, hire, fire and finished spawn. A hire is counted
 * in extraWorkerCount at once, but the worker appears only after a delay, through a coroutine run
 * on GameManager. The shuffled hire list and its refresh time persist between openings, and a paid
 * refresh clears both the station's offers and the kept list.
 */
using Group3d.Notifications;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using SUPERCharacter;

/// <summary>
/// One offer in a station's hire list; once available turns false, the offer is no longer shown or
/// hireable.
/// </summary>
[System.Serializable]
public class HireableWorker
{
    public Worker worker;
    public Sprite icon;

    public int dailyPayment;

    public bool available;
}

public class WorkersPanel : MonoBehaviour
{
    public GameObject uiObject;
    public GameObject uiObjectForHire;
    public Transform content;
    public Transform contentForHire;
    public GameObject browsePanel;
    public GameObject noHireableWorkerText;
    public GameObject noWorkerText;
    public TextMeshProUGUI maxWorkerCountText;

    private StationManager station;

    /// <summary>
    /// Static, so the ten-minute reshuffle timer is shared by every panel.
    /// </summary>
    private static float lastHireRefreshTime;
    private int stationWorkerCount;

    private List<HireableWorker> hireableWorkers = new List<HireableWorker>();
    private DetailedWorkerPanel detailedWorkerPanel;
    /// <summary>
    /// Hires whose worker has not spawned yet; counted toward the active total and the cap.
    /// </summary>
    private int extraWorkerCount;

    private void OnEnable()
    { 
        detailedWorkerPanel = GetComponentInChildren<DetailedWorkerPanel>(true);
        detailedWorkerPanel.gameObject.SetActive(false);
        Refresh();
    }

    private void Refresh()
    {
        // The station nearest the player, at any distance.
        station = StationManager.GetNearest(SUPERCharacterAIO.instance.transform.position, float.PositiveInfinity);

        stationWorkerCount = 0;

        foreach (var w in station.workers)
        {
            // Null entries and quitting workers are left out of the count.
            if(w && w.workerState != WorkerState.Quitting)
            {
                stationWorkerCount++;
            } 
        }

        // The active count includes pending hires, so 2 workers and 1 pending spawn show 3.
        maxWorkerCountText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Max Worker Count"), station.MaxWorkerCount()) + "\n" + 
            string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Active Worker Count"), stationWorkerCount + extraWorkerCount);

        Extents.Clear(content);

        foreach (var w in station.workers)
        {
            if (w.workerState != WorkerState.Quitting)
            {
                Worker worker = w;

                var instance = Instantiate(uiObject, content).GetComponent<UIContent>();

                // The icon comes from the station's offer with the same worker name; without one
                // the card keeps its default sprite.
                var hireableWorker = station.GetHireableWorker(worker.workerName);

                instance.nameText.text = w.GetName;

                instance.inputField.text = w.GetName;
                // Typing in the field renames the worker at once through overrideName.
                instance.inputField.onValueChanged.AddListener(x =>
                {
                    w.overrideName = x;
                });

                instance.secondNameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "WorkerType_" + worker.workerType);

                if (hireableWorker != null)
                {
                    instance.image.sprite = hireableWorker.icon;
                }

                instance.secondDescriptionText.text = w.dailyPayment.ToString("N1") + "$";
                instance.descriptionText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "WorkerType_" + worker.workerType);

                var lvl = worker.level;

                // Fills as many stars as the worker's level, so level 2 with five stars gives two
                // filled.
                for (int i = 0; i < instance.targetObject.transform.childCount; i++)
                {
                    if (i < lvl)
                    {
                        instance.targetObject.transform.GetChild(i).GetComponent<Image>().sprite = GameManager.instance.filledStarIcon;
                    }
                    else
                    {
                        instance.targetObject.transform.GetChild(i).GetComponent<Image>().sprite = GameManager.instance.emptyStarIcon;
                    }
                }

                // Fires and then rebuilds both lists so the counts update.
                instance.onClickEvent.AddListener(() =>
                {
                    OnFire(worker);
                    Refresh();
                });

                instance.onSecondClickEvent.AddListener(() =>
                {
                    detailedWorkerPanel.Initialize(worker);
                });
            }
        }

        Extents.Clear(contentForHire);

        // The shuffled list is kept until it is empty, ten minutes have passed or the panel is
        // opened at another station, so reopening the panel does not reorder it.
        if (hireableWorkers.Count <= 0 || Time.time > lastHireRefreshTime + 600f || !station.hireableWorkers.Contains(hireableWorkers[0]))
        {
            hireableWorkers = station.hireableWorkers.ToList().Shuffle().ToList();
            lastHireRefreshTime = Time.time;
        }

        var instantiatedCountHireableWork = 0;
        var maxInstantiatedCountHireableWork = 6;

        foreach (var h in hireableWorkers)
        {
            // Unavailable offers are skipped and do not use up one of the six places.
            if(instantiatedCountHireableWork < maxInstantiatedCountHireableWork && h.available)
            {
                HireableWorker hireableWorker = h;

                var instance = Instantiate(uiObjectForHire, contentForHire).GetComponent<UIContent>();
                var worker = h.worker;

                instance.nameText.text = h.worker.workerName;

                // Every offer shows the same level, the upgrade level plus one, so upgrade level 2
                // gives level 3 and three filled stars.
                var level = UpgradeManager.instance.GetUpgradeLevel("Better Quality Employees") + 1;

                for (int i = 0; i < instance.targetObject.transform.childCount; i++)
                {
                    if (i < level)
                    {
                        instance.targetObject.transform.GetChild(i).GetComponent<Image>().sprite = GameManager.instance.filledStarIcon;
                    }
                    else
                    {
                        instance.targetObject.transform.GetChild(i).GetComponent<Image>().sprite = GameManager.instance.emptyStarIcon;
                    }
                }

                // Pay grows by 0.75 per level but is never reduced: level 1 keeps the base, and level
                // 3 with base 100 and a multiplier of 1 gives 225.
                var dailyPayment = h.dailyPayment * Mathf.Max(level * 0.75f, 1f) * DifficultyManager.instance.GetWorkerMultiplier();

                instance.secondDescriptionText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "WorkerType_" + worker.workerType);
                instance.descriptionText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "Daily Payment"), dailyPayment.ToString("N1"));
                instance.image.sprite = h.icon;

                instance.onClickEvent.AddListener(()=> {

                    // The level and payment shown on the card are the ones passed to the hire.
                    OnHire(hireableWorker, level, dailyPayment);
                    Refresh();
                });

                // During the hire-pumper tutorial, pump worker cards get the tutorial highlight.
                if(TutorialManager.instance.IsActive(TutorialType.HirePumper) && worker.workerType == WorkerType.Pump)
                {
                    instance.GetComponent<TabletTutorialFeedback>().tutorialType.Add(TutorialType.HirePumper);
                    instance.GetComponent<TabletTutorialFeedback>().enabled = true;
                }

                instantiatedCountHireableWork++;
            }
        }

        // The browse panel is closed when nothing can be hired, and opened when the station has no
        // workers, so an empty station starts on the hire list.
        if(instantiatedCountHireableWork <= 0 && browsePanel.activeSelf)
        {
            browsePanel.SetActive(false);
        }
        else if(stationWorkerCount <= 0 && !browsePanel.activeSelf)
        {
            browsePanel.SetActive(true);
        }


        noHireableWorkerText.SetActive(instantiatedCountHireableWork <= 0);
        noWorkerText.SetActive(stationWorkerCount <= 0);
    }

    /// <summary>
    /// Costs 100 from the money display's target amount; clearing the kept list forces a reshuffle
    /// of the station's new offers.
    /// </summary>
    public void OnRefreshHireList()
    {
        if(MoneyUI.instance.targetCount >= 100f)
        {
            MoneyUI.instance.targetCount -= 100f;
            station.ResetHireableWorkers();
            hireableWorkers.Clear();
            Refresh();
        }    
        else
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"));
        }
    }

    private void OnFire(Worker worker)
    {
        Notifications.Send(string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "Fired"), worker.GetName));
        worker.DoQuit();
    }

    private void OnHire(HireableWorker hireableWorker, int level, float dailyPayment)
    {
        // Pending hires count toward the cap, so quick clicks cannot pass it while spawns wait.
        if(stationWorkerCount + extraWorkerCount >= station.MaxWorkerCount())
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You Have Maximum Employees"), NotificationType.Warning);
            return;
        }

        if (!hireableWorker.available)
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Already Hired"));
            return;
        }

        Notifications.Send(string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "Hired"), hireableWorker.worker.workerName));

        // Marked taken before the delay so the same offer cannot be hired twice.
        hireableWorker.available = false;
        // Run on GameManager, so closing the panel does not stop the spawn.
        GameManager.instance.StartCoroutine(SpawnWorker(hireableWorker, level, dailyPayment));

        if(hireableWorker.worker.workerType == WorkerType.Pump)
        {
            TutorialManager.instance.Complete(TutorialType.HirePumper);
        }
    }

    private IEnumerator SpawnWorker(HireableWorker hireableWorker, int level, float dailyPayment)
    {
        // The station hired at, kept should the panel be opened at another one before the spawn.
        StationManager station = this.station;
        extraWorkerCount++;

        // The int overload excludes the top value, so the wait is 10 to 34 whole seconds.
        yield return new WaitForSeconds(Random.Range(10, 35));

        var instantiatedObject = Instantiate(hireableWorker.worker.gameObject, station.customerSpawnPointReference.position, station.customerSpawnPointReference.rotation);
        var instantiatedWorker = instantiatedObject.GetComponent<Worker>();

        // The spawned worker gets the level and payment shown when it was hired.
        instantiatedWorker.Initialize(station, dailyPayment, level, "", new Dictionary<Worker.CanDoType, bool>());

        SoundManager.instance.PlaySound(SoundManager.SoundType.Portal, station.customerSpawnPointReference.position, 1f);

        extraWorkerCount--;

        // Rebuilds only if the panel is still open.
        if (gameObject.activeInHierarchy)
        {
            Refresh();
        }
    }
}
