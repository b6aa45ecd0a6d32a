/*
 * Keeps one discounted Purchaseable box at this spawner and replaces it each day. Start subscribes
 * to the day event and also calls the handler once, so a box exists before the first day passes.
 */
using SUPERCharacter;
using UnityEngine;

public class RandomPurchaseableSpawner : MonoBehaviour
{
    GameObject spawned;
    private void Start()
    {
        EnviroSkyMgr.instance.OnDayPassed += OnDayPassed;
        OnDayPassed();
    }

    void OnDayPassed()
    {
        if (spawned)
        {
            Destroy(spawned);
        }

        var order = OrderManager.instance.GetRandomOrder();
        var amount = Mathf.Max(order.addAmount, 1);

        // Bulk orders get an integer multiplier from 1 to 4; for example, addAmount 5 gives 5, 10,
        // 15 or 20.
        if (amount >= 5)
        {
            amount *= Random.Range(1, 5);
        }

        // The price is 65 to 85% of full price; for example, price 10 and amount 10 gives between
        // 65 and 85.
        var price = order.price * amount * Random.Range(.65f, .85f);

        var box = Instantiate(GameManager.instance.cardboardBoxObject, transform.position, transform.rotation);
        box.AddComponent<Purchaseable>().order = order;
        box.GetComponent<Purchaseable>().amount = amount;
        box.GetComponent<Purchaseable>().price = price;
        // Removes the pickup and theft components, so the box can only be bought.
        Destroy(box.GetComponent<Pickable>());
        Destroy(box.GetComponent<Stolenable>());

        try
        {
            // Copies the shared icon material before changing its texture, so other boxes keep
            // their icon. Any failure, such as a missing child or icon, leaves the default icon in
            // place.
            var mat = new Material(box.transform.Find("SM_CargoBox_Icon").GetComponent<MeshRenderer>().sharedMaterial);
            mat.SetTexture("_BaseMap", order.icon.texture);
            box.transform.Find("SM_CargoBox_Icon").GetComponent<MeshRenderer>().sharedMaterial = mat;
        }
        catch
        {

        }

        spawned = box;
    }
}
