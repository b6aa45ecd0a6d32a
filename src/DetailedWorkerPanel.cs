/*
 * Fills a worker detail panel with the worker's name, an icon from the nearest station's hireable
 * entry, and a localized type. It adds one toggle per task in the worker's CanDoList, and each
 * toggle writes changes straight back to that list.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;

public class DetailedWorkerPanel : MonoBehaviour
{
    public GameObject uiObjectForToggle;
    public Transform contentForToggle;

    public Image workerImage;
    public TextMeshProUGUI workerNameText;
    public TextMeshProUGUI workerTypeText;

    public void Initialize(Worker worker)
    {
        Extents.Clear(contentForToggle);
        var curStation = StationManager.GetNearest(Camera.main.transform.position);
        var hireableWorker = curStation.GetHireableWorker(worker.workerName);
        workerNameText.text = worker.GetName;
        workerImage.sprite = hireableWorker.icon;
        workerTypeText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "WorkerType_" + worker.workerType.ToString());

        foreach (var canDo in worker.CanDoList)
        {
            var entry = Instantiate(uiObjectForToggle, contentForToggle);
            var ui = entry.GetComponent<UIContent>();
            ui.nameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "CanDo_" + canDo.Key.ToString());
            // Sets the toggle without firing onValueChanged, so opening the panel doesn't write to
            // the worker.
            ui.toggle.SetIsOnWithoutNotify(canDo.Value);
            ui.toggle.onValueChanged.AddListener((x) => { 
                // The write happens only if the key is still in the list, so no new keys are
                // added.
                if (worker.CanDoList.ContainsKey(canDo.Key))
                {
                    worker.CanDoList[canDo.Key] = x;
                }
            });
        }
        gameObject.SetActive(true);
    }
}
