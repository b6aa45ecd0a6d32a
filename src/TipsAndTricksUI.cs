/*
 * Shows a random tip, looked up by key in the "Menu" table, when enabled and again each time ten
 * seconds pass; the same tip may come up twice in a row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class TipsAndTricksUI : MonoBehaviour
{
    public TextMeshProUGUI text;
    public string[] tips;

    private float lastTipChangeTime;

    private void OnEnable()
    {
        lastTipChangeTime = Time.time;
        text.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", tips[Random.Range(0, tips.Length)]);
    }

    private void Update()
    {
        if(Time.time > lastTipChangeTime + 10f)
        {
            lastTipChangeTime = Time.time;
            text.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", tips[Random.Range(0, tips.Length)]);
        }
    }
}
