/*
 * Builds one list entry for each BankManager loan whenever the panel is enabled and after every
 * state change. An active loan shows its remaining balance, daily payment and early-close amount,
 * and clicking it closes the loan. An inactive loan shows its terms and, if no application is
 * pending, clicking it starts one. An application waits on GameManager's coroutine runner, then
 * sends an approval or rejection mail based on CanApply. Approval credits the loan amount and
 * marks the loan active through BankManager, and every outcome rebuilds the list.
 */
using Group3d.Notifications;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class BankPanel : MonoBehaviour
{
    public GameObject uiObject;
    public Transform content;

    private void OnEnable()
    {
        Refresh();
    }
    void Refresh()
    {
        // Clears old entries first, so repeated refreshes do not stack duplicates. Each new
        // instance gets its own listeners.
        Extents.Clear(content);

        for (int i = 0; i < BankManager.instance.loans.Length; i++)
        {
            // A per-iteration copy captured by the click lambdas, so each entry's handler refers
            // to its own loan.
            int index = i;

            var loan = BankManager.instance.loans[index];
            var obj = Instantiate(uiObject, content);

            var ui = obj.GetComponent<UIContent>();

            ui.nameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Conversations", loan.bankName);
            ui.image.sprite = loan.icon;
            ui.secondImage.sprite = loan.icon;

            ui.fourthDescriptionText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "x Day"), loan.loanDay);

            if (BankManager.instance.IsLoanActive(index))
            {
                var save = BankManager.instance.GetLoanSaveData(index);
                // If the loan is active but no save data comes back, the entry keeps only the
                // texts set above and gets no status label or click handler.
                if (save != null)
                {
                    var interest = BankManager.instance.GetInterest(index);
                    // The early-close amount is the remaining balance minus interest. For example,
                    // 1200 remaining with 200 interest shows 1000.
                    var preClose = save.remainingLoan - interest;

                    ui.secondNameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Pre-Close");

                    ui.descriptionText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Daily Payment"), save.dailyPayment.ToString("F1"));
                    ui.secondDescriptionText.text = save.remainingLoan.ToString("F1") + "$";
                    ui.thirdDescriptionText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Pre-Close Amount"), preClose.ToString("F1"));

                    ui.onClickEvent.AddListener(() =>
                    {
                        // Closes the loan by the index stored in its save data, not by the loop
                        // index.
                        BankManager.instance.OnLoanEarlyClose(save.index);
                        Refresh();
                    });
                }
            }
            else
            {
                var d = BankManager.instance.GetDailyPayment(index);
                var full = BankManager.instance.GetFullInterest(index);

                ui.descriptionText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Daily Payment"), d.ToString("F1"));
                ui.secondDescriptionText.text = loan.amount.ToString("F1") + "$";
                ui.thirdDescriptionText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Interest"), loan.interest) + "\n" + full.ToString("F1") + "$";

                // applied stays true from the click until OnApply resumes. During that time the
                // entry shows In Progress and gets no handler, which blocks a second application.
                if (loan.applied)
                {
                    ui.secondNameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "In Progress");
                }
                else
                {
                    ui.secondNameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Apply");

                    ui.onClickEvent.AddListener(() =>
                    {
                        if (!TutorialManager.instance.IsCompleted())
                        {
                            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need to complete tutorial first"));
                            return;
                        }
                        // Set before the refresh, so the rebuilt entry already shows In Progress.
                        loan.applied = true;
                        // Started on GameManager, so the wait survives this panel's GameObject
                        // being deactivated, which would stop a coroutine running on it.
                        GameManager.instance.StartCoroutine(OnApply(index));
                        Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "We will send you an e-mail when your apply is completed."));

                        Refresh();
                    });
                }
            }



        }
    }

    System.Collections.IEnumerator OnApply(int index)
    {
        // The integer overload of Random.Range excludes its maximum, so the delay is 20 to 59
        // whole seconds.
        yield return new WaitForSeconds(Random.Range(20, 60));

        var loan = BankManager.instance.loans[index];
        // Cleared before the decision, so after a rejection the loan can be applied for again.
        loan.applied = false;

        if (CanApply(index))
        {
            MailManager.OnGetEmail(new MailManager.Email()
            {
                from = loan.bankName,
                date = System.DateTime.Now,
                message = "Your apply has been approved, thank you for choosing our bank.",
            });

            MoneyUI.instance.AddMoney(loan.amount);
            BankManager.instance.OnLoanActived(index);
            // Refresh runs even if the panel is hidden at this point; it then rebuilds the hidden
            // list.
            Refresh();
        }
        else
        {
            MailManager.OnGetEmail(new MailManager.Email()
            {
                from = loan.bankName,
                date = System.DateTime.Now,
                message = "Your apply has been rejected, you can reach higher loans by increasing your income level or status.",
            });
            Refresh();
        }
    }

    bool CanApply(int index)
    {
        var loan = BankManager.instance.loans[index];

        // Approval needs no unpaid bills, plus either a reputation level of at least requiredLevel
        // or money above twice the loan amount. For example, a 1000 loan with too low a level
        // needs targetCount over 2000.
        if ((ReputationManager.instance.level >= loan.requiredLevel || MoneyUI.instance.targetCount > loan.amount * 2f) && BillsManager.bills.Count <= 0)
            return true;

        return false;
    }

}
