/*
 * Runs the coin economy with two coroutines. One checks every second and adds a unit of the
 * selected coin once its value-scaled wait has passed. The other random-walks every coin's value
 * every 1.5 seconds and refreshes the mining panel if it is showing. The selection and the coin
 * array are written and read through SaveManager's save and load events.
 */
using System.Collections;
using UnityEngine;

public class CoinManager : MonoBehaviour
{
    public static CoinManager instance;

    public Coin[] coins;
    public float lastMineTime;
    public int selectedCoinToMine;

    void Awake()
    {
        instance = this;
    }
    void Start()
    {
        StartCoroutine(OnMine());
        StartCoroutine(OnUpdate());

        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
    }

    private void OnDestroy()
    {
        SaveManager.OnSave -= OnSave;
        SaveManager.OnLoad -= OnLoad;
    }

    void OnSave()
    {
        ES3.Save("Coin_SelectedCoinToMine", selectedCoinToMine);
        ES3.Save("Coins", coins);
    }

    void OnLoad()
    {
        // The current values serve as defaults when a key has not been saved.
        selectedCoinToMine = ES3.Load("Coin_SelectedCoinToMine", selectedCoinToMine);
        coins = ES3.Load("Coins", coins);
    }

    IEnumerator OnMine()
    {
        while(true)
        {
            // selectedCoinToMine is 1-based; 0 means nothing is mined. The wait grows with the
            // coin's value, e.g. value 0.5 needs 200 seconds past lastMineTime, the last coin mined.
            if (selectedCoinToMine > 0 && Time.time > (lastMineTime + (coins[selectedCoinToMine - 1].value * 400)))
            {
                coins[selectedCoinToMine - 1].haveAmount++;
                lastMineTime = Time.time;
            }

            yield return new WaitForSeconds(1);
        }
    }

    IEnumerator OnUpdate()
    {
        while (true)
        {
            for (int i = 0; i < coins.Length; i++)
            {
                float oldValueTemp = coins[i].value;
                coins[i].value += Random.Range(coins[i].changeRateMin, coins[i].changeRateMax);
                // A value of 10 with a draw of 1.5 gives 11.5, which a maxValue of 11 clamps to
                // 11, while oldValue keeps 10.
                coins[i].value = Mathf.Clamp(coins[i].value, coins[i].minValue, coins[i].maxValue);

                coins[i].oldValue = oldValueTemp;
            }

            if(MiningPanel.instance && MiningPanel.instance.gameObject.activeInHierarchy)
            {
                MiningPanel.instance.Refresh();
            }

            yield return new WaitForSeconds(1.5f);
        }


    }
}
