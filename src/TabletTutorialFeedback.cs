/*
 * Shows a tablet highlight while any of its listed tutorials is active and hides it once one of
 * them completes. On enable it picks the initial state and subscribes to each tutorial's
 * completion event. On disable it unsubscribes the same handlers, so they do not pile up across
 * enable cycles.
 */
using UnityEngine;
using System.Collections.Generic;

public class TabletTutorialFeedback : MonoBehaviour
{
    public GameObject visualTarget;
    public List<TutorialType> tutorialType = new List<TutorialType>();

    private bool IsActive()
    {
        foreach (TutorialType item in tutorialType)
        {
            if (TutorialManager.instance.IsActive(item)) return true;
        }
        return false;
    }

    void OnEnable()
    {
        // Without a TutorialManager the highlight stays visible.
        if (TutorialManager.instance && !IsActive()) visualTarget.SetActive(false);
        else visualTarget.SetActive(true);

        foreach (TutorialType item in tutorialType)
        {
            if (TutorialManager.instance)
                TutorialManager.instance.GetTutorial(item).OnCompleteAction += OnComplete;
        }
    }

    void OnDisable()
    {
        foreach (TutorialType item in tutorialType)
        {
            if (TutorialManager.instance)
                TutorialManager.instance.GetTutorial(item).OnCompleteAction -= OnComplete;
        }
    }

    void OnComplete()
    {
        visualTarget.SetActive(false);
    }
}
