/*
 * Holds the player's balance as targetCount and counts the on-screen number toward it in capped
 * steps, one step per updateDelay interval. AddMoney adds an upgrade bonus, sets balance
 * achievements, plays the collection sound and spawns a short-lived popup; the delayed overload
 * waits in a coroutine before calling it.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MoneyUI : MonoBehaviour
{
    public AudioClip collectionSound;
    public AudioSource audioSource;
    public Animator animator;
    public static MoneyUI instance;
    public TextMeshProUGUI counter;
    public float currentCount = 0;
    public float targetCount = 0;
    private float lastTime;
    public float updateDelay = 0.05f;

    private GraphicRaycaster graphicRaycaster;

    public GameObject onMoneyAddOrRemoveObject;

    /// <summary>
    /// Only the first instance to be enabled claims the static reference; later ones leave it
    /// alone.
    /// </summary>
    private void OnEnable()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    void Awake()
    {
        currentCount = 0;

        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        graphicRaycaster = GetComponent<GraphicRaycaster>();

        if (onMoneyAddOrRemoveObject)
        {
            // The popup template is kept inactive, and AddMoney activates each copy it makes.
            onMoneyAddOrRemoveObject.SetActive(false);
        }
    }

    void Update()
    {
        // Runs at most once per frame, so one step per updateDelay is only an upper rate.
        if (Time.time > lastTime + updateDelay)
        {
            lastTime = Time.time;

            var dif = Mathf.Abs(targetCount - currentCount);

            // The step is 100 while the gap is over 1000, 10 over 100, 1 from 1 upward, and the
            // exact remainder below 1. For example, from 0 to 2500 this takes 15 steps of 100, 90
            // of 10 and 100 of 1, which is 205 ticks or about 10 s at 0.05.
            if (currentCount > targetCount)
            {
                if (dif > 1000)
                {
                    currentCount -= 100;
                }
                else if (dif > 100)
                {
                    currentCount -= 10;
                }
                else if (dif >= 1)
                {
                    currentCount -= 1;
                }
                else
                {
                    currentCount -= dif;
                }
            }
            else if (currentCount < targetCount)
            {
                if (dif > 1000)
                {
                    currentCount += 100;
                }
                else if (dif > 100)
                {
                    currentCount += 10;
                }
                else if (dif >= 1)
                {
                    currentCount += 1;
                }
                else
                {
                    currentCount += dif;
                }
            }

            if (counter.text != currentCount.ToString("N0"))
            {
                counter.text = currentCount.ToString("N0");
            }

            // The counter stops receiving UI raycasts while the tablet is open.
            graphicRaycaster.enabled = UIManager.instance.tablet.gameObject.activeSelf == false;
        }
    }

    public void AddMoney(float amount, float delay)
    {
        StartCoroutine(AddMoneyDelayed(amount, delay));
    }

    IEnumerator AddMoneyDelayed(float amount, float delay)
    {
        yield return new WaitForSeconds(delay);

        AddMoney(amount);
    }

    public void AddMoney(float amount)
    {
        // At upgrade level L the bonus is amount*(L+1)*2/100, so level 1 adds 4% (100 gives 104)
        // and level 2 adds 6%. The formula would give 2% at level 0, which the next check
        // overrides to 0.
        var bonus = (amount * ((UpgradeManager.instance.GetUpgradeLevel("Trader Ability") + 1) * 2)) / 100;
        if (UpgradeManager.instance.GetUpgradeLevel("Trader Ability") <= 0)
        {
            bonus = 0;
        }

        targetCount += amount + bonus;

        animator.SetTrigger("Add");

        // Every threshold reached is set, so a gain that crosses two sets both.
        if (targetCount >= 50000)
        {
            AchievementManager.instance.SetAchievement("Earn Your First 50K");
        }
        if (targetCount >= 40000)
        {
            AchievementManager.instance.SetAchievement("Earn Your First 40K");
        }
        if (targetCount >= 30000)
        {
            AchievementManager.instance.SetAchievement("Earn Your First 30K");
        }
        if (targetCount >= 20000)
        {
            AchievementManager.instance.SetAchievement("Earn Your First 20K");
        }
        if (targetCount >= 10000)
        {
            AchievementManager.instance.SetAchievement("Earn Your First 10K");
        }

        if (audioSource && collectionSound)
        {
            audioSource.PlayOneShot(collectionSound);
        }

        if (onMoneyAddOrRemoveObject)
        {
            var popup = Instantiate(onMoneyAddOrRemoveObject, transform);
            popup.SetActive(true);
            // The popup shows the amount passed in, formatted with two decimals; the bonus is not
            // included.
            popup.GetComponentInChildren<TextMeshProUGUI>().text = "+" + amount.ToString("N2") + "$";
            popup.GetComponentInChildren<TextMeshProUGUI>().color = Color.green;

            Destroy(popup, 4f);
        }
    }
}
