/*
 * Builds a scrolling conversation log: ShowDialogue adds a localized NPC line under content, then
 * either choice buttons or an immediate dialogue.NextDialogueEntry call. Clicking a choice echoes
 * it as a player line and locks its group. It then advances the dialogue or leaves that to the
 * choice's event. The OnBargain overloads add a price box whose confirm either accepts the offer
 * on the Dialogue or jumps to a refusal dialogue that escalates with dialogue.badCounter.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class DialoguePanelUI : MonoBehaviour
{
    public Transform content;
    public GameObject choicesUIObject;
    public GameObject npcDialogueTextUIObject;
    public GameObject playerDialogueTextUIObject;
    public GameObject choiceUIObject;
    public GameObject bargainUIObject;
    public ScrollRect scrollRect;
    /// <summary>
    /// These fill {0} and {1} in localized lines. arg0 is also the starting offer for unowned
    /// items, and arg1 is the reference price for an owned car.
    /// </summary>
    public int arg0;
    public int arg1;

    int oldChildCount;
    float lerp;
    private void Start()
    {
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Eases the scrollbar toward 0 by a Time.deltaTime fraction of the remaining gap each frame,
    /// about 1.7% at 60 fps, instead of snapping.
    /// </summary>
    private void Update()
    {
        scrollRect.verticalScrollbar.value = Mathf.Lerp(scrollRect.verticalScrollbar.value, 0, Time.deltaTime * 1);
    }

    public void Initialize(Dialogue dialogue)
    {
        // Wipes the previous conversation and starts at entry 0 of dialogue 0.
        content.Clear();
        ShowDialogue(dialogue, 0, 0);
    }
    public void ShowDialogue(Dialogue dialogue, int index, int entry)
    {
        // The entry's text is a key in the Conversations table. The localized result goes through
        // string.Format, so any literal braces in it must be escaped.
        string s = LocalizationSettings.StringDatabase.GetLocalizedString(new TableReference("Conversations"), new TableEntryReference(dialogue.dialogues[index].dialogueEntries[entry].text));
        GameObject newUIObject = Instantiate(npcDialogueTextUIObject, content);
        newUIObject.GetComponent<UIContent>().descriptionText.text = string.Format(s, arg0, arg1);

        //Show choices
        if (dialogue.dialogues[index].dialogueEntries[entry].choices.Length > 0)
        {
            var choicesContent = Instantiate(choicesUIObject, content).transform;
            choicesContent.Clear();

            foreach (DialogueChoice choice in dialogue.dialogues[index].dialogueEntries[entry].choices)
            {
                var newChoiceUIObject = Instantiate(choiceUIObject, choicesContent).GetComponent<UIContent>();

                string t = LocalizationSettings.StringDatabase.GetLocalizedString(new TableReference("Conversations"), new TableEntryReference(choice.text));
                newChoiceUIObject.descriptionText.text = string.Format(t, arg0, arg1);

                // Listeners run in the order added: echo and lock, then advance, then the choice's
                // event. The echo is formatted at click time, so it uses arg0 and arg1 as they are
                // then.
                newChoiceUIObject.onClickEvent.AddListener(() => OnChoiceSelected(choicesContent, string.Format(t, arg0, arg1)));
                newChoiceUIObject.onClickEvent.AddListener(() =>
                {
                    // A choice whose event has persistent listeners leaves advancing to those
                    // listeners; only a choice with none advances the dialogue here.
                    if (choice.onSelectedEvent.GetPersistentEventCount() <= 0)
                    dialogue.NextDialogueEntry();
                    
                });
                newChoiceUIObject.onClickEvent.AddListener(() => choice.onSelectedEvent.Invoke());
            }
        }

        else
        {
            dialogue.NextDialogueEntry();
        }
    }

    private void OnChoiceSelected(Transform choiceContent, string text)
    {
        choiceContent.GetComponent<CanvasGroup>().interactable = false;
        GameObject newUIObject = Instantiate(playerDialogueTextUIObject, content);
        newUIObject.GetComponent<UIContent>().descriptionText.text = text;
    }

    public void OnBargain(Antique antique, Dialogue dialogue, int tolerance)
    {
        var bargainContent = Instantiate(bargainUIObject, content).transform;
        // When the player owns the item the field starts at its price, otherwise at arg0.
        bargainContent.GetComponent<UIContent>().inputField.text = antique.ownedByPlayer ? antique.price.ToString() : arg0.ToString();
        bargainContent.GetComponent<UIContent>().onClickEvent.AddListener(() =>
        {
            if (int.TryParse(bargainContent.GetComponent<UIContent>().inputField.text, out int offer))
            {
                // Tolerance is an integer percentage of the price: price 250 and tolerance 10 give
                // 25, so an owned item is refused above 275 and an unowned one below 225.
                var amountTolerance = (antique.price * tolerance) / 100;

                if (antique.ownedByPlayer ? offer > antique.price + amountTolerance : offer < antique.price - amountTolerance)
                {
                    // Refusals escalate through BargainBad, BargainAlmostExtraBad and
                    // BargainExtraBad for badCounter 0, 1 and 2 or more; the counter stops rising
                    // at 2.
                    if (dialogue.badCounter >= 2)
                    {
                        dialogue.GoToDialogueWithName("BargainExtraBad");
                    }
                    else
                    {
                        if (dialogue.badCounter >= 1)
                        {
                            dialogue.GoToDialogueWithName("BargainAlmostExtraBad");
                        }
                        else
                        {
                            dialogue.GoToDialogueWithName("BargainBad");
                        }
                        dialogue.badCounter++;
                    }
                }
                else
                {
                    dialogue.currentPrice = offer;
                    dialogue.OnPriceAccepted();
                }
            }
            else Debug.LogError("cant parse");
            // This runs after acceptance, refusal or a parse failure alike, so each bargain box
            // takes one offer.
            bargainContent.GetComponent<CanvasGroup>().interactable = false;

        });
    }
    public void OnBargain(CarStatus carStatus, Dialogue dialogue, int tolerance)
    {
        var bargainContent = Instantiate(bargainUIObject, content).transform;
        bargainContent.GetComponent<UIContent>().inputField.text = carStatus.ownedByPlayer ? carStatus.price.ToString() : arg0.ToString();
        bargainContent.GetComponent<UIContent>().onClickEvent.AddListener(() =>
        {
            if (int.TryParse(bargainContent.GetComponent<UIContent>().inputField.text, out int offer))
            {
                var amountTolerance = (carStatus.price * tolerance) / 100;
                // For an owned car both the limit and the tolerance use arg1: arg1 1000 and
                // tolerance 5 refuse offers above 1050.
                if (carStatus.ownedByPlayer)
                    amountTolerance = (arg1 * tolerance) / 100;

                bool refused = false;
                if (carStatus.ownedByPlayer) refused = offer > arg1 + amountTolerance;
                else refused = offer < carStatus.price - amountTolerance;
                if (refused)
                {
                    if (dialogue.badCounter >= 2)
                    {
                        dialogue.GoToDialogueWithName("BargainExtraBad");
                    }
                    else
                    {
                        if (dialogue.badCounter >= 1)
                        {
                            dialogue.GoToDialogueWithName("BargainAlmostExtraBad");
                        }
                        else
                        {
                            dialogue.GoToDialogueWithName("BargainBad");
                        }
                        dialogue.badCounter++;
                    }
                }
                else
                {
                    dialogue.currentPrice = offer;
                    dialogue.OnPriceAccepted();
                }
            }
            else Debug.LogError("cant parse");
            bargainContent.GetComponent<CanvasGroup>().interactable = false;
        });
    }
}
public static class Extents
{
    /// <summary>
    /// Destroys every direct child. Destroy is deferred to the end of the frame, so the children
    /// are still counted until then.
    /// </summary>
    public static void Clear(this Transform t)
    {
        List<GameObject> objects = new List<GameObject>();
        for (int i = 0; i < t.childCount; i++)
        {
            objects.Add(t.GetChild(i).gameObject);
        }
        foreach (var obj in objects)
        {
            UnityEngine.Object.Destroy(obj);
        }
    }

}
