/*
 * Runs a night-time card game against a dealer in which totals chase 21 and aces count 11 or 1.
 * The player sets a bet, OnStart takes it and deals, and each call or stay starts a Turn coroutine
 * that deals, settles, and then either ends the round or hands control back to the panel. The
 * static IsUsing marks the table in use, and while it is set the camera is held at the table's
 * view point. Once any round has been won, play stops for the night after a set number of rounds,
 * and the counts reset at daybreak.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using Group3d.Notifications;
using UnityEngine.Localization.Settings;

/// <summary>
/// A card template holding the prefab to place and the points it adds; a name of "A" marks an ace.
/// </summary>
[System.Serializable]
public class PokerCard
{
    public string name;
    public GameObject visual;
    public int value;
}

public class Poker : MonoBehaviour, SUPERCharacter.IInteractable
{
    public int bet = 0;
    public PokerCard[] pokerCards;
    public Transform cameraPositionReference;
    public Transform playerCardPositionReference;
    public Transform cashierCardPositionReference;
    int player = 0;
    int cashier = 0;
    int cardCount = 0;

    int winCount = 0;
    int playCount = 0;
    /// <summary>
    /// Only one table can be in use at a time. Update acts only on the table stored here, and
    /// closing the table sets this back to null.
    /// </summary>
    public static Poker IsUsing;

    List<GameObject> cards = new List<GameObject>();

    /// <summary>
    /// Interact recomputes this from the Gambler upgrade each time play begins.
    /// </summary>
    int maxWinCount = 5;

    private void Start()
    {
        // Subscribes to the daytime event so the win and play counts clear each morning.
        EnviroSkyMgr.instance.OnDayTime += OnNightEnded;
    }

    void OnNightEnded()
    {
        // Resets wins and plays at daybreak, so each night starts a fresh limit.
        winCount = 0;
        playCount = 0;
    }

    public static float maxBet 
    {
        get
        {
            // For example, a multiplier of 1 with Gambler level 2 gives 500 × 1 × 3 = 1500.
            return 500f * DifficultyManager.instance.GetPokerMultiplier() * (UpgradeManager.instance.GetUpgradeLevel("Gambler") + 1);
        }
    }

    public void OnStart()
    {
        // The bet must be positive, no larger than maxBet and covered by targetCount. Otherwise
        // nothing is dealt or charged.
        if (MoneyUI.instance.targetCount < bet || bet <= 0 || bet > maxBet)
        {
            Notifications.Send("Wrong Bet");
            return;
        }
        // Cards from the previous round stay on the table until the next valid start clears them
        // here.
        foreach (var c in cards)
        {
            Destroy(c);
        }
        cards.Clear();
        // The stake is taken up front, so a win paying double nets +bet and a draw returning the
        // stake nets zero.
        MoneyUI.instance.targetCount -= bet;
        player = 0;
        cashier = 0;
        cardCount = 0;
        UIManager.instance.pokerPanel.playerCurrentText.text = "";
        UIManager.instance.pokerPanel.cashierCurrentText.text = "";
        UIManager.instance.pokerPanel.OnTurn();
        // The opening turn deals the player's first card in the same way as a call.
        StartCoroutine(Turn(true));
        SoundManager.instance.PlaySound(SoundManager.SoundType.BlackjackStart);
    }

    IEnumerator Turn(bool playerCall)
    {
        // The panel stays locked for the whole turn, and Update only closes the table once it is
        // unlocked again.
        UIManager.instance.pokerPanel.GetComponent<CanvasGroup>().interactable = false;
        cardCount++;
        bool ended = false;
        // Random.Range with ints excludes the upper bound, so the index always falls within the
        // array.
        int id = Random.Range(0, pokerCards.Length);
        int value;
        if (playerCall)
        {
            value = pokerCards[id].value;
            // An ace counts 11 while the total is 10 or less and 1 otherwise. For example, 10 plus
            // an ace makes 21, while 11 plus an ace makes 12.
            if (pokerCards[id].name == "A")
            {
                if (player <= 10)
                {
                    value = 11;
                }
                else
                {
                    value = 1;
                }
            }
            player += value;
            UIManager.instance.pokerPanel.playerCurrentText.text = player.ToString();
            // Each card is raised 0.01 for every card already placed so stacked cards do not
            // overlap. It is then turned by a random whole-degree yaw from -45 to 44.
            var card = Instantiate(pokerCards[id].visual, playerCardPositionReference.position + new Vector3(0f, 0.01f * cards.Count, 0f), playerCardPositionReference.rotation);
            card.transform.Rotate(new Vector3(0f, Random.Range(-45, 45), 0f));
            cards.Add(card);
            SoundManager.instance.PlaySound(SoundManager.SoundType.BlackjackPlayCard);
            yield return new WaitForSeconds(1f);
        }
        if (!ended)
        {
            id = Random.Range(0, pokerCards.Length);
            // The dealer draws while under 16 or while behind the player. Otherwise the turn only
            // pauses for a second.
            if (cashier < 16 || player > cashier)
            {
                value = pokerCards[id].value;
                if (pokerCards[id].name == "A")
                {
                    if (cashier <= 10)
                    {
                        value = 11;
                    }
                    else
                    {
                        value = 1;
                    }
                }
                cashier += value;
                UIManager.instance.pokerPanel.cashierCurrentText.text = cashier.ToString();
                var cashierCard = Instantiate(pokerCards[id].visual, cashierCardPositionReference.position + new Vector3(0f, 0.01f * cards.Count, 0f), cashierCardPositionReference.rotation);
                cashierCard.transform.Rotate(new Vector3(0f, Random.Range(-45, 45), 0f));
                cards.Add(cashierCard);
                SoundManager.instance.PlaySound(SoundManager.SoundType.BlackjackPlayCard);
            }
            yield return new WaitForSeconds(1f);
        }
        if (!ended)
        {
            // The branches are tested in this order, and the first match decides the round. An
            // exact 21 for one side comes first, then both sides at 21 or more counts as a draw.
            // So player 22 against dealer 23 is a draw, but player 23 against dealer 18 is a house
            // win.
            if (player == 21 && cashier != 21)
            {
                winCount++;
                Notifications.Send(string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You Win"), bet * 2));
                MoneyUI.instance.AddMoney(bet * 2);
                SoundManager.instance.PlaySound(SoundManager.SoundType.BlackjackWin);
                AchievementManager.instance.AddStat("stat_winblackjack");
                ended = true;
            }
            else if (cashier == 21 && player != 21)
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "House Won"));
                ended = true;
            }
            else if (player >= 21 && cashier >= 21)
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Draw"));
                MoneyUI.instance.AddMoney(bet);
                ended = true;
            }
            else if (player > 21)
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "House Won"));
                ended = true;
            }
            else if (cashier > 21)
            {
                winCount++;
                Notifications.Send(string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You Win"), bet * 2));
                MoneyUI.instance.AddMoney(bet * 2);
                SoundManager.instance.PlaySound(SoundManager.SoundType.BlackjackWin);
                AchievementManager.instance.AddStat("stat_winblackjack");
                ended = true;
            }
            else if (player < cashier && !playerCall)
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "House Won"));
                ended = true;
            }
            else if (player == cashier && cashier >= 16 && !playerCall)
            {
                // A stay on a tie the dealer no longer draws on is a draw.
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Draw"));
                MoneyUI.instance.AddMoney(bet);
                ended = true;
            }
        }

        // A finished round waits 2 seconds and then reopens the panel through its OnEnable so a
        // new bet can be made. An unfinished round returns the panel to its turn state.
        if (ended)
        {
            playCount++;
            yield return new WaitForSeconds(2f);
            UIManager.instance.pokerPanel.OnEnable();
        }
        else
        {
            UIManager.instance.pokerPanel.OnTurn();
        }
        UIManager.instance.pokerPanel.GetComponent<CanvasGroup>().interactable = true;
    }

    public void SetBet(int amount)
    {
        bet = amount;
    }

    public void OnCall()
    {
        StartCoroutine(Turn(true));
    }

    public void OnStay()
    {
        StartCoroutine(Turn(false));
    }

    private void Update()
    {
        if (IsUsing == this)
        {
            // Leaving by key, by reaching the limit or by daybreak only happens while the panel is
            // unlocked, so a turn in progress always finishes first.
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Mouse1) || (playCount >= maxWinCount && winCount > 0) || !EnviroSkyMgr.instance.IsNight())
            {
                if (UIManager.instance.pokerPanel.GetComponent<CanvasGroup>().interactable)
                {
                    IsUsing = null;
                    UIManager.instance.pokerPanel.gameObject.SetActive(false);
                }
            }
            else
            {
                // While the table is in use, the camera eases toward the view point each frame at
                // ten times the frame time.
                Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, cameraPositionReference.position, Time.deltaTime * 10f);
                Camera.main.transform.rotation = Quaternion.Lerp(Camera.main.transform.rotation, cameraPositionReference.rotation, Time.deltaTime * 10f);
            }
        }
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return enabled;
    }

    public void Interact()
    {
        // The table refuses play only once the play count reaches the limit and at least one round
        // was won, so a player who loses every round is never locked out.
        if ((playCount >= maxWinCount && winCount > 0))
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "They don't want to play no more tonight"));
        }
        else if (!EnviroSkyMgr.instance.IsNight())
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "It's daytime"));
        }
        else
        {
            // For example, Gambler level 1 allows 10 rounds before the limit applies.
            maxWinCount = 5 * (UpgradeManager.instance.GetUpgradeLevel("Gambler") + 1);
            IsUsing = this;
            UIManager.instance.pokerPanel.gameObject.SetActive(true);
        }
    }

    public void Show()
    {
        // These checks run in the same order as in Interact, so the hint matches what pressing the
        // key would do.
        if ((playCount >= maxWinCount && winCount > 0))
        {
            UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "They don't want to play no more tonight");
        }
        else if (!EnviroSkyMgr.instance.IsNight())
        {
            UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "It's daytime");
        }
        else
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press To Play"), InteractKey().ToString());
        }
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
