/*
 * Drives one NPC's conversation. A conversation is a set of named branches, each with its own
 * entry cursor. This component tracks the current branch, steps through entries and jumps between
 * branches. It hands bargaining, accepted prices and fights to a Buyer or Seller on the same
 * object.
 */
using Group3d.Notifications;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Playables;
using UnityEngine.UI;

public class Dialogue : MonoBehaviour
{
    public string npcName;

    public DialogueMain[] dialogues;

    public int curIndex = 0;

    public int badCounter = 0;

    public int currentPrice = 0;

    public void OnDialogueStarted()
    {
        // Every branch cursor is rewound, so each branch starts again from its first entry in a
        // new conversation.
        curIndex = 0;

        foreach(DialogueMain d in dialogues)
        {
            d.curIndex = 0;
        }

        UIManager.instance.OnDialogue(this);
    }

    public void OnDialogueEnded()
    {
        UIManager.instance.dialoguePanelUI.gameObject.SetActive(false);

        UIManager.instance.OnDialogueEnded();

        // badCounter stays in effect for 360 s after the talk ends; each ending restarts that
        // wait.
        CancelInvoke("ResetBadCounter");
        Invoke("ResetBadCounter", 360);
    }

    void ResetBadCounter()
    {
        badCounter = 0;
    }

    public void NextDialogueEntry()
    {
        dialogues[curIndex].curIndex++;

        // A branch of 3 entries at cursor 2 moves to 3, which ends the conversation instead of
        // showing an entry.
        if(dialogues[curIndex].curIndex >= dialogues[curIndex].dialogueEntries.Length)
        {
            OnDialogueEnded();
            return;
        }

        UIManager.instance.dialoguePanelUI.ShowDialogue(this, curIndex, dialogues[curIndex].curIndex);

    }

    public void GoToDialogueWithIndex(int index)
    {
        curIndex = index;
        dialogues[curIndex].curIndex = 0;
        UIManager.instance.dialoguePanelUI.ShowDialogue(this, curIndex, 0);
    }

    public void GoToDialogueWithName(string name)
    {
        // The first branch whose text equals name is chosen; if none matches, curIndex keeps its
        // previous branch, which is then restarted.
        for (int i = 0; i < dialogues.Length; i++)
        {
            if (dialogues[i].text == name)
            {
                curIndex = i;
                break;
            }
        }

        dialogues[curIndex].curIndex = 0;
        UIManager.instance.dialoguePanelUI.ShowDialogue(this, curIndex, 0);
    }

    public void OpenBargainPanel()
    {
        // A Buyer takes precedence over a Seller, and each offers its car if set, otherwise its
        // antique.
        if(GetComponent<Buyer>())
        {
            if(GetComponent<Buyer>().lookingCarForBuy)
            {
                // Tolerance grows with the upgrade level: 0.1 at level 2 becomes 0.1 × 3 = 0.3.
                UIManager.instance.dialoguePanelUI.OnBargain(GetComponent<Buyer>().lookingCarForBuy, this, GetComponent<Buyer>().tolerance * (1 + UpgradeManager.instance.GetUpgradeLevel("Bargaining Ability")));
            }
            else
            {
                UIManager.instance.dialoguePanelUI.OnBargain(GetComponent<Buyer>().lookingAntiqueForBuy, this, GetComponent<Buyer>().tolerance * (1 + UpgradeManager.instance.GetUpgradeLevel("Bargaining Ability")));
            }

            return;
        }

        if(GetComponent<Seller>().carForSale)
        {
            UIManager.instance.dialoguePanelUI.OnBargain(GetComponent<Seller>().carForSale, this, GetComponent<Seller>().tolerance * (1 + UpgradeManager.instance.GetUpgradeLevel("Bargaining Ability")));
            return;
        }
        UIManager.instance.dialoguePanelUI.OnBargain(GetComponent<Seller>().antiqueForSale, this, GetComponent<Seller>().tolerance * (1 + UpgradeManager.instance.GetUpgradeLevel("Bargaining Ability")));
    }

    public void OnPriceAccepted()
    {
        UIManager.instance.dialoguePanelUI.gameObject.SetActive(false);

        // Seller is checked first here, the reverse of the bargaining order.
        if(GetComponent<Seller>())
        {
            GetComponent<Seller>().OnSell();
            return;
        }

        if(GetComponent<Buyer>())
        {
            GetComponent<Buyer>().OnBuy();
        }
    }

    public void OnFight()
    {
        // Only a Buyer reacts to a fight; otherwise the panel is just closed.
        if(GetComponent<Buyer>())
        {
            GetComponent<Buyer>().OnFight();
            return;
        }
        UIManager.instance.dialoguePanelUI.gameObject.SetActive(false);
    }
}
