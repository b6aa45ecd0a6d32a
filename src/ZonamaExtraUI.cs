/*
 * Swaps between two objects depending on whether OrderManager's zanamaExtra flag is set, checking
 * on enable and every thirtieth frame. Refresh is public, so other code can apply a change at once
 * through the static instance.
 */
using TMPro;
using UnityEngine;

public class ZonamaExtraUI : MonoBehaviour
{
    public static ZonamaExtraUI instance;
    public GameObject disableWhenHaveZonamaExtra;
    public GameObject enableWhenZonamaExtra;

    private void OnEnable()
    {
        instance = this;
        Refresh();
    }

    private void Update()
    {
        if(Time.frameCount % 30 == 0)
        {
            Refresh();
        }
    }

    public void Refresh()
    {
        if(OrderManager.instance.zanamaExtra)
        {
            disableWhenHaveZonamaExtra.SetActive(false);
            enableWhenZonamaExtra.SetActive(true);
        }
        else
        {
            disableWhenHaveZonamaExtra.SetActive(true);
            enableWhenZonamaExtra.SetActive(false);
        }
    }
}
