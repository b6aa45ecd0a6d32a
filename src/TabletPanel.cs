/*
 * Runs the tablet screen, whose first child stays as the home view and whose other children are
 * panels opened one at a time. Opening the tablet binds its canvas to the UI camera, refreshes the
 * clock and unread markers, closes every panel and deselects any held equipment.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class TabletPanel : MonoBehaviour
{
    public static TabletPanel instance;

    public TextMeshProUGUI timeAndDateText;
    public Image unreadMailImage;
    public Image unreadRatingImage;

    private void OnEnable()
    {
        instance = this;

        // The camera is set only when a canvas, a main camera and its "UI Camera" child all exist.
        if (GetComponent<Canvas>() && Camera.main && Camera.main.transform.Find("UI Camera"))
        {
            GetComponent<Canvas>().worldCamera = Camera.main.transform.Find("UI Camera").GetComponent<Camera>();
        }

        CheckUnreads();
        Back();

        if (PlayerEquipment.instance && PlayerEquipment.instance.current >= 0)
        {
            PlayerEquipment.instance.OnDeselect(false);
        }
    }

    public void CheckUnreads()
    {
        if (EnviroSkyMgr.instance)
        {
            timeAndDateText.text = EnviroSkyMgr.instance.GetTimeString();
        }

        if (MailManager.instance)
        {
            unreadMailImage.enabled = MailManager.instance.HasUnread();
        }

        if(ReputationManager.instance)
        {
            unreadRatingImage.enabled =  ReputationManager.instance.HasUnread();
        }
    }

    public bool AnyPanelOpened()
    {
        // Starts at 1, so the home child never counts as an open panel.
        for (int i = 1; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject.activeSelf)
            {
                return true;
            }
        }

        return false;
    }

    public void Back()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            if (i > 0)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Back skips child 0, so OpenPanel(0) leaves only the home view visible.
    /// </summary>
    public void OpenPanel(int index)
    {
        Back();
        transform.GetChild(index).gameObject.SetActive(true);
    }
}
