/*
 * Runs a case-opening spin. Refresh fills the scrolling strip with 100 cases drawn by weight.
 * CaseScroll moves that strip and then calls GetClosest, which takes the case under the arrow as
 * the win. OnSell pays the win out. The selected index sets both the entry fee and how much each
 * case's chance weight is scaled, and curCase and sellPrice carry the win from GetClosest to
 * OnSell.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Group3d.Notifications;
using UnityEngine.Localization.Settings;

public class CaseDropPanel : MonoBehaviour
{
    [System.Serializable]
    public class Case
    {
        public string name;
        public int sellPrice;
        public Color color;
        public Sprite icon;
        public int chance;
    }
    public GameObject uiObject;
    public Transform content;
    public Transform arrow;
    public TextMeshProUGUI openText;
    public TextMeshProUGUI chanceText;

    public GameObject winPanel;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI priceText;
    public Image iconImage;
    public Image colorImage;

    public Case[] cases;
    public int selectedIndex;
    public int enterPrice { get { return EnterPrice(selectedIndex); } }
    /// <summary>
    /// The fee grows by 50 per index step: index 0 costs 50, and index 3 costs 200.
    /// </summary>
    public static int EnterPrice(int index) { return (index + 1) * 50; }
    Case curCase;
    float sellPrice;
    private void OnEnable()
    {
        Refresh();
        // Shows the last case's chance scaled by the selected index, so chance 5 at index 2 shows
        // "%15".
        chanceText.text = "%" + (cases[^1].chance * (selectedIndex + 1)).ToString();
    }

    public void Refresh()
    {
        // Leaves the strip unchanged while it moves, so the win read at the end comes from the
        // entries that actually scrolled.
        if (GetComponentInChildren<CaseScroll>()._isScrolling) return;
        openText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Open") + "\n" + string.Format("({0})$", enterPrice);

        ChancePool<Case> pool = new ChancePool<Case>();
        for (int i = 0; i < cases.Length; i++)
        {
            var curC = cases[i];
            // Example: chance 10 at index 2 gives weight 30, while chance 20 at index 2 gives 60
            // and is capped to 50.
            pool.AddItem(curC, Mathf.Min(curC.chance * (selectedIndex + 1), 50), true);
        }

        Extents.Clear(content);
        for (int i = 0; i < 100; i++)
        {
            var c = pool.GetItem();
            var obj = Instantiate(uiObject, content);
            var ui = obj.GetComponent<UIContent>();
            ui.nameText.text = c.name;
            ui.image.sprite = c.icon;
            ui.secondImage.color = c.color;
            // Each entry keeps its Case so GetClosest can read the win back from whichever child
            // ends nearest the arrow.
            ui.Case = c;
        }
    }
    public void SelectEnterPrice(int index)
    {
        selectedIndex = index;
        openText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Open") + "\n" + string.Format("({0})$", enterPrice);
        chanceText.text = "%" + (cases[^1].chance * (selectedIndex + 1)).ToString();
    }

    /// <summary>
    /// enteredIndex is the index captured when the spin was paid for, so changing the selection
    /// mid-spin doesn't change the fee the payout is compared against.
    /// </summary>
    public void GetClosest(int enteredIndex)
    {
        Case closest = null;
        float dist = Mathf.Infinity;
        for (int i = 0; i < content.childCount; i++)
        {
            var elem = content.GetChild(i);
            float curDist = Vector3.Distance(arrow.position, elem.position);
            // A strict comparison keeps the earliest child when two are equally close to the
            // arrow.
            if (curDist < dist)
            {
                dist = curDist;
                closest = elem.GetComponent<UIContent>().Case;
            }
        }
        curCase = closest;
        if (curCase != null) {
            sellPrice = curCase.sellPrice;
            nameText.text = curCase.name;
            priceText.text = sellPrice.ToString("N1") + "$";
            colorImage.color = curCase.color;
            iconImage.sprite = curCase.icon;
            winPanel.SetActive(true);
            // The big sound plays when the payout is at least double the fee paid for the spin,
            // e.g. a fee of 100 and a sell price of 200.
            if(sellPrice >= EnterPrice(enteredIndex) * 2)
            {
                SoundManager.instance.PlaySound(SoundManager.SoundType.CaseOpenBig, 0.5f);
            }
            else
            {
                SoundManager.instance.PlaySound(SoundManager.SoundType.CaseOpenNormal, 0.5f);
            }
        } 
    }
    public void OnSell()
    {
        // Clearing curCase after paying means a second call pays nothing until another spin is
        // won.
        if (curCase == null) return;
        MoneyUI.instance.AddMoney(sellPrice);
        curCase = null;
        winPanel.SetActive(false);
        // Restores the button label that CaseScroll switched to the in-progress text.
        openText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Open") + "\n" + string.Format("({0})$", enterPrice);
    }
}
