/*
 * Holds one tutorial step's settings and shows the step through UIManager. OnStart displays the
 * header, can also show a detailed panel with description and icon, and highlights the outline
 * target. OnComplete marks the step done, removes the highlight and advances TutorialManager.
 * header and description are keys into the Tutorial localization table, not display text.
 */
using Group3d.Notifications;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

[System.Serializable]
public class Tutorial
{
    public TutorialType tutorialType;
    public bool completed;
    public int requiredDay;
    public bool showDetailedTutorial;
    [Multiline] public string header;
    [Multiline] public string description;
    public Sprite icon;
    public EPOOutline.Outlinable outlinable;

    /// <summary>
    /// Optional hooks, each checked for null: the start hook runs at the end of OnStart, and the
    /// complete hook runs in OnComplete before TutorialManager.Next.
    /// </summary>
    public System.Action OnStartAction;
    public System.Action OnCompleteAction;

    public void OnStart()
    {
        UIManager.instance.tutorialNameText.text = LocalizationSettings.StringDatabase.GetLocalizedString(new TableReference("Tutorial"), new TableEntryReference(header, ""));
        UIManager.instance.tutorialCanvasGroup.alpha = 1F;
        UIManager.instance.tutorialAnimator.SetTrigger("Play");
        
        if(showDetailedTutorial)
        {
            UIManager.instance.detailedTutorialNameText.text = LocalizationSettings.StringDatabase.GetLocalizedString(new TableReference("Tutorial"), new TableEntryReference(header, ""));
            UIManager.instance.detailedTutorialDescriptionText.text = LocalizationSettings.StringDatabase.GetLocalizedString(new TableReference("Tutorial"), new TableEntryReference(description, ""));

            // Without an icon the image is disabled, so no sprite left from an earlier step shows.
            if(icon)
            {
                UIManager.instance.detailedTutorialImage.sprite = icon;
                UIManager.instance.detailedTutorialImage.enabled = true;
            }
            else
            {
                UIManager.instance.detailedTutorialImage.enabled = false;
            }

            UIManager.instance.detailedTutorialPanelObject.SetActive(true);
            SoundManager.instance.PlaySound(SoundManager.SoundType.DetailedTutorialShowUp, 0.4F);
        }

        if(outlinable)
        {
            outlinable.enabled = true;
        }

        if(OnStartAction != null)
        {
            OnStartAction();
        }
    }

    /// <summary>
    /// Shows the same localized header as OnStart, with the progress below it.
    /// </summary>
    public void OnUpdate(string description)
    {
        UIManager.instance.tutorialNameText.text = LocalizationSettings.StringDatabase.GetLocalizedString(new TableReference("Tutorial"), new TableEntryReference(header, "")) + "\n" + description;
    }

    public void OnComplete()
    {
        // completed is set before OnCompleteAction and Next run, so either can already see this
        // step as finished.
        completed = true;

        if(outlinable)
        {
            outlinable.enabled = false;
        }

        if(OnCompleteAction != null)
        {
            OnCompleteAction();
        }

        TutorialManager.instance.Next();
    }
}
