/*
 * Lists each entry of the static BillsManager.bills with its localized type, amount and date. A
 * click pays the bill only when targetCount covers the payout: it deducts the money, removes that
 * bill and rebuilds the list. Otherwise the click does nothing.
 */
using Group3d.Notifications;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class BillsUI : MonoBehaviour
{
    public GameObject uiObject;
    public Transform content;

    private void OnEnable()
    {
        RefreshBills();
    }
    void RefreshBills()
    {
        Extents.Clear(content);

        for (int i = 0; i < BillsManager.bills.Count; i++)
        {
            // Captured by the click lambda. Removal is by reference, so shifting list indexes
            // cannot change which bill gets paid.
            BillsManager.Bill bill = BillsManager.bills[i];
            var entry = Instantiate(uiObject, content);

            entry.GetComponent<UIContent>().nameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", bill.billType.ToString());
            // N0 formats the amount with group separators and no decimals.
            entry.GetComponent<UIContent>().descriptionText.text = bill.payout.ToString("N0") + "$";
            entry.GetComponent<UIContent>().secondDescriptionText.text = bill.date.ToShortDateString();

            entry.GetComponent<UIContent>().onClickEvent.AddListener(() =>
            {
                if (MoneyUI.instance.targetCount >= bill.payout)
                {
                    MoneyUI.instance.targetCount -= bill.payout;
                    BillsManager.bills.Remove(bill);
                    RefreshBills();
                }
            });
        }
    }
}
