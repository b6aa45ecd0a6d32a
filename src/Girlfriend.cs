/*
 * Runs the girlfriend character, whose love score drives dialogue, animation, mail and whether she
 * stays active at all. Each passing day costs 3 love and allows one more conversation, and a gift
 * adds 20. Love is capped at 100, and at 0 or below she is deactivated and stops reacting to days.
 * Love and the baby count are written and read through the save events.
 */
using System;

using TMPro;

using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

using Group3d.Notifications;
using SUPERCharacter;

public class Girlfriend : MonoBehaviour, IInteractable
{
    #region Singleton

    public static Girlfriend instance;

    #endregion

    /// <summary>
    /// Starting at 50 with no attention, the daily loss brings love to 20 on day 10, which sends
    /// the reminder mail, and to -1 on day 17, which hides her.
    /// </summary>
    public int love = 50;
    private bool canTalk = true;

    #region Public References

    public Dialogue dialogue;
    public Animator animator;

    public GameObject[] babyVisuals;
    private int babyCount;

    #endregion

    #region Unity Functions

    private void Start()
    {
        instance = this;

        EnviroSkyMgr.instance.OnDayPassed += Instance_OnDayPassed;

        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
    }

    private void OnDestroy()
    {
        // The sky manager may already be gone during scene teardown.
        if (EnviroSkyMgr.instance != null)
            EnviroSkyMgr.instance.OnDayPassed -= Instance_OnDayPassed;

        SaveManager.OnSave -= OnSave;
        SaveManager.OnLoad -= OnLoad;
    }

    private void OnSave()
    {
        ES3.Save("Girlfriend_Love", love);
        ES3.Save("BabyCount", babyCount);
    }

    private void OnLoad()
    {
        // Turns on the first babyCount visuals and leaves the rest as they are. A loaded love of 0
        // or less hides her, just as ChangeLove would.
        love = ES3.Load("Girlfriend_Love", love);

        babyCount = ES3.Load<int>("BabyCount", babyCount);

        for (int i = 0; i < babyVisuals.Length; i++)
        {
            if (i < babyCount)
            {
                babyVisuals[i].SetActive(true);
            }
        }

        if (love <= 0)
            gameObject.SetActive(false);
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    private void Instance_OnDayPassed()
    {
        if (love <= 0)
            return;

        canTalk = true;
        ChangeLove(-3);

        // The reminder mail goes out only once love is 20 or lower, and only if one isn't already
        // in the inbox.
        if (love > 20)
            return;

        if (MailManager.Contains("Girlfriend Love"))
            return;

        MailManager.OnGetEmail(new MailManager.Email()
        {
            from = "Girlfriend Love",
            date = DateTime.Now,
            message = "My love, can you show me a little more attention? For example, you could try buying a flower. I'm sure they sell it in the bazaar.",
        });
    }

    public bool Usable()
    {
        return enabled && love > 0;
    }

    /// <summary>
    /// Allows one conversation per day: canTalk goes false here and is restored on the next day
    /// change. At 70 love or more the dialogue opens on a different branch. She turns to face the
    /// camera with the height difference removed, so she stays upright.
    /// </summary>
    public void Interact()
    {
        if (!canTalk)
            return;

        UIManager.instance.dialoguePanelUI.arg0 = love;
        dialogue.OnDialogueStarted();
        Extents.Clear(UIManager.instance.dialoguePanelUI.content);

        if (love >= 70)
        {
            dialogue.GoToDialogueWithName("Sex");
        }
        else
        {
            dialogue.GoToDialogueWithName("Normal");
        }

        Vector3 direction = Camera.main.transform.position - transform.position;
        direction.y = 0;
        transform.rotation = Quaternion.LookRotation(direction);

        canTalk = false;
    }

    public void Show()
    {
        if (canTalk)
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Talk", null, FallbackBehavior.UseProjectSettings, new object[0]), InteractKey().ToString()) + "\n" + String.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Love", null, FallbackBehavior.UseProjectSettings, new object[0]), love);
        else
            UIManager.instance.interactText.text = String.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Love", null, FallbackBehavior.UseProjectSettings, new object[0]), love);

        // Each call pushes Hide 0.1 seconds later, so the text stays up while Show keeps being
        // called and clears soon after the calls stop.
        if (IsInvoking("Hide"))
            CancelInvoke("Hide");

        Invoke("Hide", 0.1f);
    }

    private void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    /// <summary>
    /// A held gift is consumed for +20 love. Without one, a notification is shown and love is
    /// unchanged.
    /// </summary>
    public void OnGiftChoice()
    {
        if (Pickable.current && Pickable.current.pickableType == PickableType.Gift)
        {
            dialogue.GoToDialogueWithName("Have Gift");

            ChangeLove(20);
            Destroy(Pickable.current.gameObject);

            AchievementManager.instance.SetAchievement("Buy Gift For Girlfriend");
        }
        else
        {
            dialogue.GoToDialogueWithName("No Gift");

            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "I dont have that", null, FallbackBehavior.UseProjectSettings, new object[0]), NotificationType.Positive);
        }
    }

    #endregion

    /// <summary>
    /// Only the top is clamped, so love can drop below 0. Any change made while the dialogue panel
    /// is open ends the dialogue, so a gift accepted mid-conversation closes it right after the
    /// Have Gift branch is chosen.
    /// </summary>
    public void ChangeLove(int amount)
    {
        love += amount;

        if (love > 100)
            love = 100;

        if (love >= 70)
        {
            animator.SetTrigger("Dance");

            AchievementManager.instance.SetAchievement("Love Steps");
        }
        else if (love <= 0)
        {
            gameObject.SetActive(false);
        }

        if (UIManager.instance.dialoguePanelUI.gameObject.activeSelf)
            dialogue.OnDialogueEnded();
    }
}
