/*
 * Lists the mails in MailManager.emails. Clicking one opens it in a reading pane and marks it
 * read, and toggled rows are collected in deleteList so RemoveMails can delete them together. Each
 * rebuild empties deleteList because the old rows are gone.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Localization.Settings;

public class EmailPanel : MonoBehaviour
{
    public GameObject uiObject;
    public Transform content;
    public GameObject readingPanelObject;
    public TextMeshProUGUI fromText;
    public TextMeshProUGUI messageText;

    List<MailManager.Email> deleteList = new List<MailManager.Email>();

    private void OnEnable()
    {
        // Starts with no mail open each time the panel is shown.
        readingPanelObject.SetActive(false);
        Refresh();
        TutorialManager.instance.Complete(TutorialType.OpenEmails);
    }

    private void OnDisable()
    {
        // Mail not read.
        if (GetComponentInParent<TabletPanel>())
        {
            // Lets the parent tablet recount unread mail after mails may have been opened here.
            GetComponentInParent<TabletPanel>().CheckUnreads();
        }
    }

    private void Refresh()
    {
        Extents.Clear(content);
        deleteList.Clear();
        for (int i = 0; i < MailManager.emails.Count; i++)
        {
            var email = MailManager.emails[i];
            var mailObject = Instantiate(uiObject, content);
            mailObject.GetComponent<UIContent>().nameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Conversations", email.from);
            mailObject.GetComponent<UIContent>().descriptionText.text = email.date.ToShortDateString();
            // Only unread mails turn on the row's marker image.
            if (!email.isReaded)
                mailObject.GetComponent<UIContent>().image.enabled = true;
            mailObject.GetComponent<UIContent>().onClickEvent.AddListener(
                () =>
                {
                    SoundManager.instance.PlaySound(SoundManager.SoundType.UIClick, 1f);
                    fromText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Conversations", email.from);
                    messageText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Conversations", email.message);
                    email.isReaded = true;
                    readingPanelObject.SetActive(true);
                }
                );
            mailObject.GetComponent<UIContent>().onValueChangedEvent.AddListener(() =>
            {
                // Each change flips membership, so ticking and then unticking a row leaves it out
                // of deleteList.
                if (deleteList.Contains(email))
                    deleteList.Remove(email);
                else
                    deleteList.Add(email);
            });
        }
    }

    public void RemoveMails()
    {
        // Removes every mail in deleteList from the shared list, then rebuilds the rows.
        MailManager.emails.RemoveAll((x) => deleteList.Contains(x));
        deleteList.Clear();
        Refresh();
    }
}
