/*
 * Models the mother's mental value on a 0 to 100 scale. It loses 2 each day, which also re-allows
 * one conversation per day, and is stored and restored through SaveManager's save and load events.
 * Talking opens a dialogue branch chosen by that value, and handing over a held pill raises it by
 * 20. Reaching 100 pays 500 once; dropping to 0 or below disables the object and sends a single
 * mail.
 */
using System;
using Group3d.Notifications;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class Mother : MonoBehaviour, IInteractable
{
    public static Mother instance;
    public int mental = 50;
    private bool canTalk = true;
    public Dialogue dialogue;
    public Animator animator;

    void Start()
    {
        instance = this;
        // These handlers are added with += and never removed here, so MenuManager's reset of the
        // SaveManager events is what keeps them from piling up.
        EnviroSkyMgr.instance.OnDayPassed += Instance_OnDayPassed;
        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
    }

    private void OnSave()
    {
        ES3.Save("Mother_Mental", mental);
        ES3.Save("Mother_MoneyGiven", moneyGiven);
    }

    private void OnLoad()
    {
        // The current values serve as defaults when a key is missing. A stored value of 0 or below
        // hides her immediately.
        mental = ES3.Load("Mother_Mental", mental);
        moneyGiven = ES3.Load("Mother_MoneyGiven", moneyGiven);
        if (mental <= 0)
        {
            gameObject.SetActive(false);
        }
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    private void Instance_OnDayPassed()
    {
        // Decay and the daily conversation reset only run while she is alive. For example,
        // starting at 50 she reaches 20 after 15 days, and the medicine mail is sent unless
        // MailManager already contains one under that name.
        if (mental > 0)
        {
            canTalk = true;
            ChangeMental(-2);
            if (mental <= 20)
            {
                if (!MailManager.Contains("Mother Mental"))
                {
                    MailManager.OnGetEmail(new MailManager.Email()
                    {
                        from = "Mother Mental",
                        date = DateTime.Now,
                        message = "Son, my health is deteriorating. Can you get me some medicine? It is sold during the day at the pharmacy in the bazaar.",
                    });
                }
            }
        }
    }

    public bool Usable()
    {
        // False while the component is disabled or once mental reaches 0.
        return enabled && mental > 0;
    }


    public void Interact()
    {
        if (canTalk)
        {
            UIManager.instance.dialoguePanelUI.arg0 = mental;
            dialogue.OnDialogueStarted();
            Extents.Clear(UIManager.instance.dialoguePanelUI.content);

            // The branch is chosen by mental: below 10 is "Sick", 10 to 24 is "Bad", and 25 or
            // more is "Normal". A value of exactly 25 still counts as sick for the animator in
            // ChangeMental.
            if (mental < 10)
            {
                dialogue.GoToDialogueWithName("Sick");
            }
            else if (mental < 25)
            {
                dialogue.GoToDialogueWithName("Bad");
            }
            else
            {
                dialogue.GoToDialogueWithName("Normal");
            }

            Vector3 direction = Camera.main.transform.position - transform.position;
            // Flattening the direction turns her only around the vertical axis toward the camera.
            direction.y = 0;
            transform.rotation = Quaternion.LookRotation(direction);

            canTalk = false;
        }
    }

    public void Show()
    {
        if (canTalk)
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Talk"), InteractKey().ToString()) + "\n" + string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Mental"), mental);
        }
        else
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Mental"), mental);
        }

        // Each call pushes the clear back by 0.1 s, so the text stays only while Show keeps being
        // called.
        if (IsInvoking("Hide")) CancelInvoke("Hide");
        Invoke("Hide", 0.1f);
    }

    private void Hide()
    {
        UIManager.instance.interactText.text = "";
    }


    bool moneyGiven;

    public void OnPillsChoice()
    {
        // Needs a currently held pickable of type Pill, and destroys it. The achievement is set on
        // every delivery, while the 500 is paid only the first time she reaches 100.
        if (Pickable.current && Pickable.current.pickableType == PickableType.Pill)
        {
            dialogue.GoToDialogueWithName("Have Pills");
            ChangeMental(20);
            Destroy(Pickable.current.gameObject);

            if (mental >= 100 && !moneyGiven)
            {
                moneyGiven = true;
                MoneyUI.instance.AddMoney(500);

                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Your mother gave you all the money she had"), NotificationType.Normal);
            }

            AchievementManager.instance.SetAchievement("Buy Medicine For Mom");
        }
        else
        {
            dialogue.GoToDialogueWithName("No Pills");
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "I dont have that"), NotificationType.Normal);
        }
    }


    /// <summary>
    /// Only the upper bound is clamped, so the value can go below 0. At 0 or below the object is
    /// disabled, and the death mail is sent only if none exists yet.
    /// </summary>
    public void ChangeMental(int amount)
    {
        mental += amount;
        if (mental > 100) mental = 100;

        if (mental <= 0)
        {
            gameObject.SetActive(false);
            if (MailManager.Contains("Mother Dead"))
            {
                return;
            }

            MailManager.OnGetEmail(new MailManager.Email()
            {
                from = "Mother Dead",
                date = DateTime.Now,
                message = "Mother_Dead_Mail",
            });
        }
        else if (mental <= 25)
        {
            //sick 
            animator.SetFloat("Sick", 1);

        }
        else
        {
            animator.SetFloat("Sick", 0);
        }

        // Any open dialogue panel is closed after every change, including the change made while
        // handing over pills.
        if (UIManager.instance.dialoguePanelUI.gameObject.activeSelf)
        {
            dialogue.OnDialogueEnded();
        }
    }
}
