/*
 * Keeps received emails in a static list and announces each new one with a notification and a
 * sound. The list is stored and restored through the save system's OnSave and OnLoad events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Group3d.Notifications;
using UnityEngine.Localization.Settings;

public class MailManager : MonoBehaviour
{
    public static MailManager instance;

    [System.Serializable]
    public class Email
    {
        public string from;
        public string message;
        public DateTime date;
        public bool isReaded;
    }

    public static List<Email> emails = new List<Email>();

    /// <summary>
    /// Matches the sender by exact string and returns true on the first match.
    /// </summary>
    public static bool Contains(string from)
    {
        foreach (var email in emails)
        {
            if (email.from == from)
            {
                return true;
            }
        }
        return false;
    }

    public static void OnGetEmail(Email email)
    {
        emails.Add(email);

        Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Received an email"), NotificationType.Normal);
        SoundManager.instance.PlaySound(SoundManager.SoundType.Mail, 0.6f);
    }

    private void Awake()
    {
        instance = this;

        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
    }

    /// <summary>
    /// The events are static, so unsubscribing here stops them from calling into a destroyed
    /// manager.
    /// </summary>
    private void OnDestroy()
    {
        SaveManager.OnSave -= OnSave;
        SaveManager.OnLoad -= OnLoad;
    }

    private void OnSave()
    {
        ES3.Save("Mails", emails);
    }

    private void OnLoad()
    {
        // Replaces the whole list. A save without the key yields an empty list.
        emails = ES3.Load("Mails", new List<Email>());
    }

    public bool HasUnread()
    {
        foreach (var email in emails)
        {
            if (!email.isReaded)
            {
                return true;
            }
        }
        return false;
    }
}
