/*
 * Drives the poker table UI by showing the bet panel first and the play panel after OnTurn, and
 * forwarding button presses to Poker.IsUsing. OnEnable caps the bet slider at the player's money
 * rounded up, or at Poker.maxBet when that is lower. Each action is skipped when Poker.IsUsing is
 * null, and OnExit clears it and hides the panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PokerUIPanel : MonoBehaviour
{
    public GameObject betPanel;
    public GameObject playPanel;

    public Slider betSlider;

    public TextMeshProUGUI playerCurrentText;
    public TextMeshProUGUI cashierCurrentText;

    public void OnEnable() {
        playPanel.SetActive(false);
        betPanel.SetActive(true);

        betSlider.maxValue = Mathf.Min(Mathf.CeilToInt(MoneyUI.instance.targetCount), Poker.maxBet);

        // Starts at a quarter of the money; with 400 the slider begins at 100. Slider.value clamps
        // to maxValue.
        betSlider.value = MoneyUI.instance.targetCount / 4f;
        betSlider.GetComponentInChildren<TextMeshProUGUI>().text = betSlider.value.ToString("N0") + "$";
    }

    public void OnBetChanged(float value)
    {
        betSlider.GetComponentInChildren<TextMeshProUGUI>().text = value.ToString("N0") + "$";
    }

    public void OnTurn()
    {
        playPanel.SetActive(true);
        betPanel.SetActive(false);
    }

    public void OnBet()
    {
        if(Poker.IsUsing != null)
        {
            // The bet is rounded to a whole number before the hand starts.
            Poker.IsUsing.SetBet(Mathf.RoundToInt(betSlider.value));
            Poker.IsUsing.OnStart();
        }
    }

    public void OnCall()
    {
        if (Poker.IsUsing != null)
        {
            Poker.IsUsing.OnCall();
        }
    }

    public void OnStay()
    {
        if (Poker.IsUsing != null)
        {
            Poker.IsUsing.OnStay();
        }
    }

    public void OnExit()
    {
        Poker.IsUsing = null;
        gameObject.SetActive(false);
    }

}
