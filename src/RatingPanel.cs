/*
 * Rebuilds a list of up to 70 ratings from ReputationManager, newest first, every time the panel
 * is enabled, and marks each shown rating as read. Twitch ratings get a visible delete control
 * that removes the rating and rebuilds the list. On disable, the parent TabletPanel, if there is
 * one, is asked to recheck unread items.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class RatingPanel : MonoBehaviour
{
    public GameObject uiObject;
    public Transform content;

    void OnEnable()
    {
        Refresh();
    }

    void Refresh()
    {
        // Clears the old entries first so that rebuilding does not duplicate them.
        Extents.Clear(content);

        var list = ReputationManager.instance.ratings.ToList();
        list.Reverse();

        // Ratings beyond the newest 70 are not shown and stay unread.
        for (int i = 0; i < Mathf.Min(list.Count, 70); i++)
        {
            var rating = list[i];
            var uiInstance = Instantiate(uiObject, content);
            uiInstance.GetComponent<UIContent>().nameText.text = rating.from;

            // Twitch messages are shown as raw text; other messages are keys into the
            // "Conversations" string table.
            if (rating.fromTwitch)
            {
                uiInstance.GetComponent<UIContent>().descriptionText.text = rating.message;
            }
            else
            {
                uiInstance.GetComponent<UIContent>().descriptionText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Conversations", rating.message);
            }

            uiInstance.GetComponent<UIContent>().secondNameText.text = rating.ratingAmount.ToString();
            rating.isReaded = true;

            // Only Twitch ratings can be deleted; the click handler removes that exact Rating
            // object and then rebuilds the list.
            if (rating.fromTwitch)
            {
                uiInstance.GetComponent<UIContent>().onClickEvent.AddListener(() =>
                {
                    ReputationManager.instance.ratings.Remove(rating);
                    Refresh();
                });

                uiInstance.GetComponent<UIContent>().targetObject.SetActive(true);
            }
            else
            {
                uiInstance.GetComponent<UIContent>().targetObject.SetActive(false);
            }
        }
    }

    void OnDisable()
    {
        if (GetComponentInParent<TabletPanel>())
        {
            GetComponentInParent<TabletPanel>().CheckUnreads();
        }
    }
}
