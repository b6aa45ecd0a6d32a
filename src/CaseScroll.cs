/*
 * Starts and animates the spin for the parent CaseDropPanel. Scroll charges the fee and rebuilds
 * the strip, and FixedUpdate slides it with falling speed until it stops, then asks the panel for
 * the winner.
 */
using UnityEngine;
using Group3d.Notifications;
using UnityEngine.Localization.Settings;
using TMPro;

public class CaseScroll : MonoBehaviour
{
    public bool _isScrolling = false;
    Vector3 basePosition;
    CaseDropPanel caseDropPanel;
    float _speed = 4f;
    int enteredIndex;
    void Start()
    {
        basePosition = transform.localPosition;
        caseDropPanel = GetComponentInParent<CaseDropPanel>();
    }
    public void Scroll()
    {
        if (_isScrolling) return;
        if (MoneyUI.instance.targetCount < caseDropPanel.enterPrice)
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"));
            return;
        }
        // Captured at the start so the result is judged against the fee actually paid.
        enteredIndex = caseDropPanel.selectedIndex;
        MoneyUI.instance.targetCount -= caseDropPanel.enterPrice;
        // Must run before _isScrolling is set, since Refresh returns early while a spin is in
        // progress.
        caseDropPanel.Refresh();
        transform.localPosition = basePosition;
        _speed = 4;
        _isScrolling = true;
        SoundManager.instance.PlaySound(SoundManager.SoundType.CaseStart, 1f);
        caseDropPanel.openText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "In Progress");
    }


    private void FixedUpdate()
    {
        if (!_isScrolling) return;
        transform.position -= transform.right * _speed * Time.fixedDeltaTime;

        // Speed drops by 0.625 per second, so from 4 it stops after about 6.4 seconds.
        if (_speed > 0)
            _speed -= Time.fixedDeltaTime / 16 * 10;
        else
        {
            _speed = 0;
            _isScrolling = false;
            caseDropPanel.GetClosest(enteredIndex);
        }
    }
}
