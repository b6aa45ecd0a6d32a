/*
 * Models one car that the player can buy, or can own and list for sale to buyer NPCs. Start
 * registers every car in AllCars. A car not owned by the player gets a random header, fuel type,
 * mileage, condition and price, goes into OnSellCars, and has a round of photos taken by a
 * temporary camera. Interact either buys the car or toggles its listing in OnSellCarsByPlayer, and
 * Update asks BuyerManager for a buyer from time to time while a player car is listed. When save
 * is set, saving and loading can remove the car, and the price is scaled by difficulty one second
 * after a load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Group3d.Notifications;
using MTAssets.EasyMinimapSystem;
using SUPERCharacter;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering.Universal;
public class CarStatus : MonoBehaviour, IInteractable
{
    public string carName = "default";
    public string brand = "BWM";
    public string model = "E6";
    public string year = "2005";
    public int price = 2000;
    /// <summary>
    /// Starts as a localization key; Start replaces it with the localized text for cars not owned
    /// by the player.
    /// </summary>
    public string header = "CarSaleHeader_1";
    public GameObject onSaleVisualObject;
    /// <summary>
    /// Chooses the branch taken in Start, Update, Interact and Show.
    /// </summary>
    public bool ownedByPlayer;
    public MinimapItem minimapItem;
    /// <summary>
    /// Read in Start to subscribe to SaveManager, and again in OnDestroy to unsubscribe under the
    /// same condition.
    /// </summary>
    public bool save;
    public bool purchaseable;
    public int km;
    public FuelType fuelType;
    public NewStatus newStatus;
    public int overridePrice;
    public string details;
    public Texture2D image;
    public int purchasePrice;
    public List<Texture2D> carImages = new List<Texture2D>();
    /// <summary>
    /// With npcDelay, spaces out buyer requests; the first needs 150 seconds, and later ones need
    /// 150 to 339 seconds, since an int Random.Range excludes its maximum.
    /// </summary>
    private float lastBuyerSpawnTime;
    private float npcDelay = 150;
    private List<Buyer> buyers = new List<Buyer>();
    /// <summary>
    /// Kept in fields so that OnDestroy can release the camera and texture of a shoot that has not
    /// finished.
    /// </summary>
    private Camera photoCamera;
    private RenderTexture photoTexture;
    private void Awake()
    {
        minimapItem = GetComponent<MinimapItem>();
    }
    private void Start()
    {
        AllCars.Add(this);
        if (!ownedByPlayer)
        {
            // The int Range gives an index from 0 to 3, covering all four headerArray keys.
            header = LocalizationSettings.StringDatabase.GetLocalizedString("UI", headerArray[UnityEngine.Random.Range(0, headerArray.Length)]);
            // Casts 0, 1 or 2 to FuelType.
            fuelType = (FuelType)UnityEngine.Random.Range(0, 3);
            km = UnityEngine.Random.Range(0, 100000);
            // Mileage runs from 0 to 99999: under 100 is BrandNew, under 30000 is Newish, and the
            // rest is SecondHand; for example, 45000 km is SecondHand.
            if (km < 100)
            {
                newStatus = NewStatus.BrandNew;
            }
            else if (km < 30000)
            {
                newStatus = NewStatus.Newish;
            }
            else
            {
                newStatus = NewStatus.SecondHand;
            }
            // Must come after fuelType, km and newStatus are set, because CalculatePrice reads all
            // three.
            price = CalculatePrice();
            onSaleVisualObject.SetActive(true);
            OnSellCars.Add(this);
            StartCoroutine(TakeCarPhotos());
        }
        if (save)
        {
            SaveManager.OnSave += OnSave;
            SaveManager.OnLoad += OnLoad;
        }
    }
    private void OnSave()
    {
        if (save && !gameObject.activeSelf)
        {
            // Only the presence of the key matters, since OnLoad never reads the stored true. Only
            // cars that are inactive when the game saves write it.
            ES3.Save<bool>("CarStatus_" + transform.name, true);
        }
    }
    private void OnLoad()
    {
        if (save && ES3.KeyExists("CarStatus_" + transform.name))
        {
            Destroy(gameObject);
        }
        // Runs even for a car destroyed just above. Example: a price of 2000 with a multiplier of
        // 1.2 becomes 2400.
        Invoke(nameof(SetDifficultyPrice), 1f);
    }
    private void SetDifficultyPrice()
    {
        float priceFloat = price;
        priceFloat *= DifficultyManager.instance.GetFamilyCarMultiplier();
        price = Mathf.RoundToInt(priceFloat);
    }
    private int CalculatePrice()
    {
        int calculatedPrice = price;
        // Each factor is rounded to an int in turn. Example: 2000 with jitter 1.0 stays 2000;
        // SecondHand at 70000 km with 0.87 gives 1740; Diesel at 1.05 then gives 1827.
        calculatedPrice = Mathf.RoundToInt(calculatedPrice * UnityEngine.Random.Range(0.95f, 1.05f));
        // Newish cars get no condition factor, and a fuel type other than Electric or Diesel gets
        // no fuel factor.
        if (newStatus == NewStatus.BrandNew)
        {
            calculatedPrice = Mathf.RoundToInt(calculatedPrice * UnityEngine.Random.Range(1.05f, 1.1f));
        }
        else if (newStatus == NewStatus.SecondHand)
        {
            if (km < 60000)
            {
                calculatedPrice = Mathf.RoundToInt(calculatedPrice * UnityEngine.Random.Range(0.9f, 0.95f));
            }
            else
            {
                calculatedPrice = Mathf.RoundToInt(calculatedPrice * UnityEngine.Random.Range(0.85f, 0.9f));
            }
        }
        if (fuelType == FuelType.Electric)
        {
            calculatedPrice = Mathf.RoundToInt(calculatedPrice * UnityEngine.Random.Range(0.95f, 0.99f));
        }
        else if (fuelType == FuelType.Diesel)
        {
            calculatedPrice = Mathf.RoundToInt(calculatedPrice * UnityEngine.Random.Range(1.025f, 1.075f));
        }
        return calculatedPrice;
    }
    private IEnumerator TakeCarPhotos()
    {
        // The camera stands 1.25 units up and 5 units to the car's right, aimed at its pivot.
        Camera cam = photoCamera = new GameObject("Cam for ss").AddComponent<Camera>();
        cam.transform.position = transform.position + Vector3.up * 1.25f + transform.right * 5;
        cam.transform.LookAt(transform, Vector3.up);
        cam.targetDisplay = 5;
        cam.GetUniversalAdditionalCameraData().SetRenderer(1);
        RenderTexture rt = photoTexture = new RenderTexture(500, 400, 24);
        yield return new WaitForSeconds(1);
        // Takes 4 to 7 shots. Integer division sets the step, so 7 shots turn 51 degrees each,
        // covering 357 degrees, and 4 shots turn 90.
        int rng = UnityEngine.Random.Range(4, 8);
        float rotateDegree = 360 / rng;
        for (int i = 0; i < rng; i++)
        {
            cam.targetTexture = rt;
            cam.Render();
            // Each shot becomes a new Texture2D, which OnDestroy destroys along with the others in
            // carImages.
            Texture2D t = rt.toTexture2D();
            carImages.Add(t);
            cam.transform.RotateAround(transform.position, Vector3.up, rotateDegree);
            yield return new WaitForSeconds(0.5f);
        }
        // Stays null until the shoot ends.
        image = carImages[UnityEngine.Random.Range(0, carImages.Count)];
        Destroy(rt);
        Destroy(cam.gameObject);
    }
    private void OnDestroy()
    {
        AllCars.Remove(this);
        if (OnSellCars.Contains(this))
        {
            OnSellCars.Remove(this);
        }
        // List.Remove does nothing when the car is absent, so every list can be cleared safely
        // here.
        OnSellCarsByPlayer.Remove(this);
        // The photo camera and texture of an unfinished shoot, and the photos taken, go with the
        // car.
        if (photoCamera)
        {
            Destroy(photoCamera.gameObject);
        }
        Destroy(photoTexture);
        foreach (Texture2D carImage in carImages)
        {
            Destroy(carImage);
        }
        if (save)
        {
            SaveManager.OnSave -= OnSave;
            SaveManager.OnLoad -= OnLoad;
        }
    }
    /// <summary>
    /// Acts only while the car is listed. It clears ownership and the sign, and Update's spawning
    /// stops because ownedByPlayer is false.
    /// </summary>
    public void OnSell()
    {
        if (OnSellCarsByPlayer.Contains(this))
        {
            OnSellCarsByPlayer.Remove(this);
            onSaleVisualObject.SetActive(false);
            ownedByPlayer = false;
            TutorialManager.instance.Complete(TutorialType.CompleteSellVehicle);
        }
    }
    /// <summary>
    /// Static lists shared by all cars. AllCars holds each car that has run Start, OnSellCars holds
    /// unowned cars still for sale, and OnSellCarsByPlayer holds the player's listings.
    /// </summary>
    public static List<CarStatus> AllCars = new List<CarStatus>();
    public static List<CarStatus> OnSellCarsByPlayer = new List<CarStatus>();
    public static List<CarStatus> OnSellCars = new List<CarStatus>();
    public static string[] headerArray = new string[] { "CarSaleHeader_1", "CarSaleHeader_2", "CarSaleHeader_3", "CarSaleHeader_4" };
    /// <summary>
    /// Toggles the listing of a player-owned car. Listing needs a NavMesh point within 10 units of
    /// the car; otherwise it sends a notice and plays no sound. It does nothing for cars the player
    /// does not own.
    /// </summary>
    public void ChangeSellStatus()
    {
        if (ownedByPlayer)
        {
            if (OnSellCarsByPlayer.Contains(this))
            {
                OnSellCarsByPlayer.Remove(this);
                onSaleVisualObject.SetActive(false);
            }
            else
            {
                if (!NavMesh.SamplePosition(transform.position, out NavMeshHit hit, 10, NavMesh.AllAreas))
                {
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Need to close station"), NotificationType.Default);
                    return;
                }
                OnSellCarsByPlayer.Add(this);
                onSaleVisualObject.SetActive(true);
                TutorialManager.instance.Complete(TutorialType.SellCar);
            }
            SoundManager.instance.PlaySound(SoundManager.SoundType.CarSaleStatusChanged, 1f);
        }
    }
    /// <summary>
    /// Spawns buyers for a listed player car. Once both tutorial steps are complete and money is at
    /// least 100, a request happens in daylight every npcDelay seconds; otherwise one happens every
    /// 10 seconds, day or night. Example: listed at t=500 with npcDelay 150, the first request
    /// comes after t=650.
    /// </summary>
    void Update()
    {
        if (onSaleVisualObject.activeSelf && ownedByPlayer)
        {
            if (TutorialManager.instance.IsCompleted(TutorialType.WaitForBuyer) && TutorialManager.instance.IsCompleted(TutorialType.CompleteSellVehicle) && MoneyUI.instance.targetCount >= 100)
            {
                if (!EnviroSkyMgr.instance.IsNight() && Time.time > lastBuyerSpawnTime + npcDelay)
                {
                    lastBuyerSpawnTime = Time.time;
                    npcDelay = UnityEngine.Random.Range(150, 340);
                    // Buyers more than 100 units from the camera are switched off and destroyed,
                    // and dead or inactive ones pruned, so at most one tracked buyer exists per
                    // car.
                    foreach (var item in buyers)
                    {
                        if (item && Vector3.Distance(item.transform.position, Camera.main.transform.position) > 100)
                        {
                            item.gameObject.SetActive(false);
                            Destroy(item.gameObject);
                        }
                    }
                    buyers.RemoveAll(x => x == null || !x.gameObject.activeSelf);
                    // A null result from Get adds nothing, and the next try waits for the next
                    // interval.
                    if (buyers.Count < 1)
                    {
                        Buyer buyer = BuyerManager.instance.Get(this);
                        if (buyer)
                        {
                            buyers.Add(buyer);
                        }
                    }
                }
            }
            else if (Time.time > lastBuyerSpawnTime + 10)
            {
                lastBuyerSpawnTime = Time.time;
                foreach (var item in buyers)
                {
                    if (item && Vector3.Distance(item.transform.position, Camera.main.transform.position) > 100)
                    {
                        item.gameObject.SetActive(false);
                        Destroy(item.gameObject);
                    }
                }
                buyers.RemoveAll(x => x == null || !x.gameObject.activeSelf);
                if (buyers.Count < 1)
                {
                    Buyer buyer = BuyerManager.instance.Get(this);
                    if (buyer)
                    {
                        buyers.Add(buyer);
                    }
                }
            }
        }
        else
        {
            // Holding the timer at the current time makes the wait start fresh when the car is
            // listed.
            lastBuyerSpawnTime = Time.time;
        }
    }
    public KeyCode InteractKey()
    {
        return KeyCode.F;
    }
    public bool Usable()
    {
        // Both the purchase branch and the listing branch of Interact are reached only through
        // this check.
        return enabled && (ownedByPlayer || purchaseable);
    }
    public void Interact()
    {
        if (TutorialManager.instance.IsActive(TutorialType.ExitBuilding))
        {
            // The 5-second throttle uses a static timestamp shared with other tutorial notices.
            if (Time.time > TutorialManager.lastTutorialNotificationTime + 5f)
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need to complete tutorial first"), NotificationType.Default);
                TutorialManager.lastTutorialNotificationTime = Time.time;
            }
            return;
        }
        // During the buyer tutorial steps, a car that is already listed cannot be unlisted.
        if (TutorialManager.instance.IsActive(TutorialType.WaitForBuyer) || TutorialManager.instance.IsActive(TutorialType.TalkWithBuyer) || TutorialManager.instance.IsActive(TutorialType.CompleteSellVehicle))
        {
            if (OnSellCarsByPlayer.Contains(this))
            {
                if (Time.time > TutorialManager.lastTutorialNotificationTime + 5f)
                {
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need to complete tutorial first"), NotificationType.Default);
                    TutorialManager.lastTutorialNotificationTime = Time.time;
                }
                return;
            }
        }
        if (ownedByPlayer)
        {
            ChangeSellStatus();
        }
        else
        {
            // Money is checked against price and then deducted from targetCount. The car leaves
            // OnSellCars, is marked owned, loses its minimap icon and sale sign, and records
            // purchasePrice.
            if (MoneyUI.instance.targetCount >= price)
            {
                MoneyUI.instance.targetCount -= price;
                OnSellCars.Remove(this);
                ownedByPlayer = true;
                minimapItem.enabled = false;
                onSaleVisualObject.SetActive(false);
                purchasePrice = price;
            }
            else
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"), NotificationType.Default);
            }
        }
    }
    /// <summary>
    /// Needs calling every frame while the prompt should show. Each call pushes Hide 0.1 s later,
    /// so the text clears about 0.1 s after the calls stop.
    /// </summary>
    public void Show()
    {
        if (ownedByPlayer)
        {
            if (!onSaleVisualObject.activeSelf)
            {
                UIManager.instance.secondInteractText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Put to sale"), InteractKey().ToString());
            }
            else
            {
                UIManager.instance.secondInteractText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Remove from sale"), InteractKey().ToString());
            }
        }
        else
        {
            // The arguments are the key, "brand model" and the price with one decimal, for example
            // 2,040.0 under an English culture.
            UIManager.instance.secondInteractText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Purchase"), InteractKey().ToString(), brand + " " + model, price.ToString("N1"));
        }
        if (IsInvoking(nameof(Hide)))
        {
            CancelInvoke(nameof(Hide));
        }
        Invoke(nameof(Hide), 0.1f);
    }
    private void Hide()
    {
        UIManager.instance.secondInteractText.text = "";
    }
}
