/*
 * Offers fixed bank loans and tracks the ones taken out. A taken loan becomes a LoanSaveData entry
 * holding its loan index, the balance still owed and a fixed daily payment. Each passing day
 * subtracts the payment from the player's money and removes finished loans. The active list is
 * stored under "Loans". Loan length is set from the difficulty at start and again one second after
 * loading: 7 days on Hard, 15 on Medium, 30 otherwise.
 */
using Group3d.Notifications;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class BankManager : MonoBehaviour
{
    [Serializable]
    public class Loan
    {
        public string bankName;
        public Sprite icon;
        public float amount;
        [Range(5f, 30f)]
        public float interest;
        public int requiredLevel;
        public int loanDay;
        public bool applied;
    }

    [Serializable]
    public class LoanSaveData
    {
        /// <summary>
        /// Index into the loans array.
        /// </summary>
        public int index;
        public float remainingLoan;
        public float dailyPayment;
    }

    public static BankManager instance;
    public Loan[] loans;
    public List<LoanSaveData> activeLoans = new List<LoanSaveData>();

    /// <summary>
    /// Returns the first entry for the index, or null if that loan is not active.
    /// </summary>
    public LoanSaveData GetLoanSaveData(int index)
    {
        foreach (LoanSaveData item in activeLoans)
        {
            if (item.index == index)
            {
                return item;
            }
        }
        return null;
    }

    public bool IsLoanActive(int index)
    {
        for (int i = 0; i < activeLoans.Count; i++)
        {
            if (activeLoans[i].index == index)
            {
                return true;
            }
        }
        return false;
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
        EnviroSkyMgr.instance.OnDayPassed += OnDayPassed;
        SetLoanDays();
    }

    private void OnDestroy()
    {
        SaveManager.OnSave -= OnSave;
        SaveManager.OnLoad -= OnLoad;
    }

    private void OnDayPassed()
    {
        // Finished loans are collected first and removed afterwards, because removing from
        // activeLoans inside its own foreach would throw.
        List<LoanSaveData> paidOff = new List<LoanSaveData>();
        foreach (LoanSaveData item in activeLoans)
        {
            // The last payment takes only what remains; money may go negative since no balance is
            // checked.
            float payment = Mathf.Min(item.dailyPayment, item.remainingLoan);
            MoneyUI.instance.targetCount -= payment;
            item.remainingLoan -= payment;
            if (item.remainingLoan <= 0f)
            {
                paidOff.Add(item);
            }
        }
        foreach (LoanSaveData paidOffLoan in paidOff)
        {
            activeLoans.Remove(paidOffLoan);
        }
    }

    private void OnSave()
    {
        ES3.Save("Loans", activeLoans);
    }

    private void OnLoad()
    {
        // The current list is the fallback when no "Loans" key exists, so an empty save keeps what
        // is in memory.
        activeLoans = ES3.Load("Loans", activeLoans);
        // Runs one second later, so loanDay uses whatever difficulty is set by then.
        Invoke("SetLoanDays", 1f);
    }

    private void SetLoanDays()
    {
        foreach (Loan loan in loans)
        {
            if (DifficultyManager.instance.difficulty == DifficultyManager.Difficulty.Hard)
            {
                loan.loanDay = 7;
            }
            else if (DifficultyManager.instance.difficulty == DifficultyManager.Difficulty.Medium)
            {
                loan.loanDay = 15;
            }
            else
            {
                loan.loanDay = 30;
            }
        }
    }

    public float GetInterest(int index)
    {
        Loan loan = loans[index];
        return loan.amount * loan.interest / 100f;
    }

    public float GetFullInterest(int index)
    {
        Loan loan = loans[index];
        float interest = loan.amount * loan.interest / 100f;
        return loan.amount + interest;
    }

    /// <summary>
    /// Example: amount 1000 at 10 percent gives 100 interest and 1100 total, which over 15 days is
    /// about 73.33 per day.
    /// </summary>
    public float GetDailyPayment(int index)
    {
        Loan loan = loans[index];
        float interest = loan.amount * loan.interest / 100f;
        float total = loan.amount + interest;
        return total / loan.loanDay;
    }

    /// <summary>
    /// Each call adds a new entry without checking IsLoanActive, so the same index can be active
    /// more than once.
    /// </summary>
    public void OnLoanActived(int index)
    {
        LoanSaveData loanSaveData = new LoanSaveData();
        loanSaveData.index = index;
        Loan loan = loans[index];
        float interest = loan.amount * loan.interest / 100f;
        float total = loan.amount + interest;
        loanSaveData.remainingLoan = total;
        // The payment is fixed here, so a later change to loanDay does not alter loans already
        // running.
        float dailyPayment = total / loan.loanDay;
        loanSaveData.dailyPayment = dailyPayment;
        activeLoans.Add(loanSaveData);
    }

    public void OnLoanEarlyClose(int index)
    {
        LoanSaveData loanSaveData = GetLoanSaveData(index);
        float interest = GetInterest(index);
        // Closing early waives the interest, e.g. 1100 total with 500 left and 100 interest costs
        // 400; with less than the interest left it costs nothing.
        float cost = Mathf.Max(loanSaveData.remainingLoan - interest, 0f);
        if (MoneyUI.instance.targetCount >= cost)
        {
            MoneyUI.instance.targetCount -= cost;
            activeLoans.Remove(loanSaveData);
        }
        else
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"));
        }
    }
}
