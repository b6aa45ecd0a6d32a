/*
 * Shows the reputation level as a row of star images and, when reputation is gained, a short-lived
 * popup with the amount. Awake collects the stars and hides the popup template; OnAdd spawns a
 * copy of that template and then recolours the stars from ReputationManager's level.
 */
using Group3d.Notifications;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class ReputationStarsUI : MonoBehaviour
{
    public static ReputationStarsUI instance;

    private Image[] stars;

    public Sprite emptyStarIcon;
    public Sprite filledStarIcon;
    public GameObject onAddOrRemoveObject;

    private void Awake()
    {
        instance = this;

        if (onAddOrRemoveObject)
        {
            onAddOrRemoveObject.SetActive(false);
        }

        // GetComponentsInChildren also returns an Image on this object itself, so every Image
        // found here is treated as a star.
        stars = GetComponentsInChildren<Image>();
    }

    public void OnAdd(int amount, string type)
    {
        if (onAddOrRemoveObject)
        {
            var instantiated = Instantiate(onAddOrRemoveObject, transform.parent);
            instantiated.SetActive(true);
            instantiated.GetComponentInChildren<TextMeshProUGUI>().text = "+" + amount + " " + LocalizationSettings.StringDatabase.GetLocalizedString("UI", type);
            // The popup copy removes itself after four seconds, so repeated gains can overlap.
            Destroy(instantiated, 4f);
        }

        CheckStars();
    }

    public void CheckStars()
    {
        for (int i = 0; i < stars.Length; i++)
        {
            // With level 2 and five stars, stars 0 and 1 are filled and stars 2 to 4 are empty.
            if(i < ReputationManager.instance.level)
            {
                stars[i].sprite = filledStarIcon;
            }
            else
            {
                stars[i].sprite = emptyStarIcon;
            }
        }
    }
}
