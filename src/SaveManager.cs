/*
 * Saves and restores the game world through ES3 key-value storage. Save allows at most one save
 * per five seconds of game time. SaveGlobal then walks each static registry, copies each object's
 * state into the serializable structs below and writes each list under its own key. It also stores
 * a camera screenshot, raises OnSave and writes the cache to disk a quarter second later. Start
 * waits two real seconds and then LoadGlobal reads the same keys, spawning prefabs through
 * OrderManager, GalleryManager or BuildingManager and copying the stored values back. Each object
 * is handled in its own try block, so one failure is logged and the rest still load.
 */
using EasyBuildSystem.Features.Runtime.Bases;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using GleyTrafficSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using SUPERCharacter;
using UnityEngine;

public class SaveManager : MonoBehaviour
{
    /// <summary>
    /// Snapshot of one cardboard box. The box is rebuilt on load by looking up its order by name,
    /// so a name with no matching order drops the box.
    /// </summary>
    [Serializable] public struct BoxSaveData
    {
        public string name;
        public int amount;
        public Vector3 position;
        public PickableType pickableType;
        public int upgradeLevel;
        /// <summary>
        /// Taken from the Box itself, while selfDurability comes from the Durability component on
        /// the same object; the two are stored and restored separately.
        /// </summary>
        public float durability;
        public float selfDurability;
    }
    
    /// <summary>
    /// Snapshot of one player-owned car. On load, name selects the gallery entry whose prefab is
    /// spawned.
    /// </summary>
    [Serializable] public struct CarSaveData
    {
        public string name;
        public Vector3 position;
        public Quaternion rotation;
        public bool isOnSale;
        /// <summary>
        /// Holds the car's overridePrice, not a catalogue price.
        /// </summary>
        public int price;
        public int purchasePrice;
        public string header;
        public string details;
        /// <summary>
        /// Stays 0 when the car has no PlayerCar component, because the field is only written when
        /// that component exists.
        /// </summary>
        public float fuel;
    }
    [Serializable] public struct ChairSaveData
    {
        public string name;
        public Vector3 position;
        public Quaternion rotation;
    }
    [Serializable] public struct ComputerPartSaveData
    {
        public string name;
        public Vector3 position;
        public Quaternion rotation;
    }
    [Serializable] public struct DecorationSaveData
    {
        public string name;
        public Vector3 position;
        public Quaternion rotation;
    }
    [Serializable] public struct EquippableSaveData
    {
        public string name;
        public Vector3 position;
        public float durability;
    }
    [Serializable] public struct FuelCanSaveData
    {
        public Vector3 position;
        public Quaternion rotation;
        public float amount;
    }
    [Serializable] public struct GrocerySaveData
    {
        public string name;
        public Vector3 position;
    }

    /// <summary>
    /// Set in Awake, so it points at the most recently awakened SaveManager.
    /// </summary>
    public static SaveManager instance;
    public static bool autoSave;
    public static Action OnSave, OnLoad;
    /// <summary>
    /// Game-time stamp of the last accepted save, compared against Time.fixedTime by Save to
    /// enforce the five-second gap.
    /// </summary>
    public float lastSaveTime;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Runs as a coroutine so loading happens two real seconds after the scene starts. lastSaveTime
    /// is stamped both before and after the wait, which blocks any Save call for five seconds after
    /// loading begins.
    /// </summary>
    private IEnumerator Start()
    {
        lastSaveTime = Time.fixedTime;
        // Uses real time, so the delay still ends if the time scale is 0.
        yield return new WaitForSecondsRealtime(2);
        lastSaveTime = Time.fixedTime;
        LoadGlobal();
    }

    public void Save()
    {
        // Time.fixedTime is scaled game time, so the gap counts game seconds. For example, a save
        // at 10.0 makes any call before 15.0 return without saving.
        if (Time.fixedTime < lastSaveTime + 5f)
        {
            return;
        }

        lastSaveTime = Time.fixedTime;
        SaveGlobal();
    }

    /// <summary>
    /// Every section stages its data with ES3.Save, and the file on disk is written only by Store.
    /// </summary>
    private void SaveGlobal()
    {
        // DateTime.Now is the real clock, while "Date" below holds the in-game date from
        // EnviroSkyMgr.
        ES3.Save("LastPlayDate", DateTime.Now);
        ES3.Save("Date", EnviroSkyMgr.instance.GetDateAsDateTime());
        ES3.Save("Player Position", SUPERCharacterAIO.instance.transform.position);
        // Stores the MoneyUI target value.
        ES3.Save("Money", MoneyUI.instance.targetCount);

        List<BuildingPart.SaveSettings> parts = new List<BuildingPart.SaveSettings>();

        // Null entries in the registry are skipped. An exception from one part is logged and does
        // not stop the others.
        for (int i = 0; i < BuildingManager.Instance.RegisteredBuildingParts.Count; i++)
        {
            try
            {
                var part = BuildingManager.Instance.RegisteredBuildingParts[i];
                if (part)
                {
                    parts.Add(part.GetSaveData());
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }
        ES3.Save("BuildingParts", parts);

        // Keyed by world position, because LoadGlobal finds the live pump again by position rather
        // than by identity. Two pumps at the same position make Add throw; the catch logs it and
        // the second pump is not stored.
        Dictionary<Vector3, int> upgradeablePumps = new();

        for (int i = 0; i < UpgradeablePump.upgradeablePumps.Count; i++)
        {
            try
            {
                var pump = UpgradeablePump.upgradeablePumps[i];
                if (pump)
                {
                    // A pump with no first pump, or whose first pump is unlocked, is recorded. A
                    // pump whose first pump is still locked is left out, so it gets no entry on
                    // load.
                    if (pump.firstPump == null || pump.firstPump.isUnlocked)
                    {
                        upgradeablePumps.Add(pump.transform.position, pump.currentUpgrade);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }
        ES3.Save("UpgradeablePumps", upgradeablePumps);

        List<BoxSaveData> boxes = new List<BoxSaveData>();
        foreach (Box box in Box.boxes)
        {
            try
            {
                if (box)
                {
                    BoxSaveData data = new BoxSaveData();
                    data.position = box.transform.position;
                    data.amount = box.amount;
                    // Reads the Pickable and Durability components directly, so a box missing
                    // either throws. That box is then logged and left out of the list.
                    data.pickableType = box.GetComponent<Pickable>().pickableType;
                    data.name = box.order.name;
                    data.upgradeLevel = box.upgradeLevel;
                    data.durability = box.durability;
                    data.selfDurability = box.GetComponent<Durability>().durability;
                    boxes.Add(data);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }

        ES3.Save("BoxSaveDatas", boxes);

        List<GrocerySaveData> groceryObjects = new List<GrocerySaveData>();
        foreach (GroceryObject groceryObject in GroceryObject.groceryObjects)
        {
            try
            {
                if (groceryObject)
                {
                    GrocerySaveData data = new();
                    data.position = groceryObject.transform.position;
                    data.name = groceryObject.groceryName;
                    groceryObjects.Add(data);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }
        ES3.Save("GrocerySaveDatas", groceryObjects);

        List<EquippableSaveData> equippables = new List<EquippableSaveData>();
        foreach (Equippable equippable in Equippable.equippables)
        {
            try
            {
                // Equippables flagged manualSave are excluded from this list.
                if (equippable && !equippable.manualSave)
                {
                    EquippableSaveData data = new();
                    data.position = equippable.transform.position;
                    data.name = equippable.itemName;
                    data.durability = equippable.durability;
                    equippables.Add(data);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }
        ES3.Save("EquippableSaveDatas", equippables);

        List<CarSaveData> cars = new List<CarSaveData>();
        foreach (CarStatus car in CarStatus.AllCars)
        {
            try
            {
                // Only cars owned by the player are stored, and any car whose save flag is set is
                // excluded.
                if (car && car.ownedByPlayer && !car.save)
                {
                    CarSaveData data = new();
                    data.name = car.carName;
                    data.position = car.transform.position;
                    data.rotation = car.transform.rotation;
                    // Sale status is stored as membership in CarStatus.OnSellCarsByPlayer rather
                    // than as a field on the car.
                    data.isOnSale = CarStatus.OnSellCarsByPlayer.Contains(car);
                    data.header = car.header;
                    data.price = car.overridePrice;
                    data.details = car.details;
                    data.purchasePrice = car.purchasePrice;

                    if (car.GetComponent<PlayerCar>())
                    {
                        data.fuel = car.GetComponent<PlayerCar>().fuel;
                    }

                    cars.Add(data);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }
        ES3.Save("CarSaveDatas", cars);

        List<ComputerPartSaveData> computerPartSaveDatas = new List<ComputerPartSaveData>();
        foreach (ComputerPart computerPart in ComputerPart.computerParts)
        {
            try
            {
                if (computerPart)
                {
                    ComputerPartSaveData data = new();
                    data.position = computerPart.transform.position;
                    data.rotation = computerPart.transform.rotation;
                    data.name = computerPart.partName;
                    computerPartSaveDatas.Add(data);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }
        ES3.Save("ComputerPartSaveDatas", computerPartSaveDatas);

        List<ChairSaveData> chairs = new List<ChairSaveData>();
        foreach (Chair chair in Chair.chairs)
        {
            try
            {
                // A chair that is also a ComputerPart or a BuildingPart is already covered by
                // those lists, so excluding it here keeps it from being spawned twice on load.
                if (chair && chair.GetComponent<ComputerPart>() == false && chair.GetComponent<BuildingPart>() == false)
                {
                    ChairSaveData data = new();
                    data.position = chair.transform.position;
                    data.rotation = chair.transform.rotation;
                    data.name = chair.saveName;
                    chairs.Add(data);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }
        ES3.Save("ChairSaveDatas", chairs);

        List<FuelCanSaveData> fuelCanSaveDatas = new List<FuelCanSaveData>();
        foreach (FuelCan fuelCan in FuelCan.fuelCans)
        {
            try
            {
                if (fuelCan)
                {
                    FuelCanSaveData data = new();
                    data.position = fuelCan.transform.position;
                    data.rotation = fuelCan.transform.rotation;
                    data.amount = fuelCan.amount;
                    fuelCanSaveDatas.Add(data);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }
        ES3.Save("FuelCanSaveDatas", fuelCanSaveDatas);


        List<DecorationSaveData> decorationSaveDatas = new List<DecorationSaveData>();
        foreach (Pickable pickable in Pickable.pickables)
        {
            try
            {
                // Only Pickables typed Decoration are saved here. Other pickable types reach the
                // file only through their own registries.
                if (pickable && pickable.pickableType == PickableType.Decoration)
                {
                    DecorationSaveData data = new();
                    data.name = pickable.pickableName;
                    data.position = pickable.transform.position;
                    data.rotation = pickable.transform.rotation;
                    decorationSaveDatas.Add(data);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }
        ES3.Save("DecorationSaveDatas", decorationSaveDatas);


        try
        {
            // Without a main camera no screenshot is written and the previous "Screenshot" value
            // is kept.
            if (Camera.main)
            {
                ES3.Save("Screenshot", SaveCameraView(Camera.main));
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.StackTrace + " " + e.Message);
        }

        // Invoked after every built-in key has been staged, so subscribers can add their own keys
        // before the delayed flush.
        if (OnSave != null) OnSave.Invoke();

        // The flush to disk is delayed by a quarter second so keys written by OnSave subscribers
        // in that window are included. The wait is in real time, so a save from the pause menu,
        // where the time scale is 0, still reaches disk.
        StartCoroutine(Store());
    }

    /// <summary>
    /// Writes ES3's cached file to disk once, a quarter second after staging.
    /// </summary>
    IEnumerator Store()
    {
        yield return new WaitForSecondsRealtime(0.25f);
        ES3.StoreCachedFile();
    }
    /// <summary>
    /// Returns a JPG at quality 25 at full screen resolution, for example 1920 by 1080 pixels,
    /// which keeps the stored screenshot small.
    /// </summary>
    private byte[] SaveCameraView(Camera cam)
    {
        // Renders the camera into an off-screen texture sized to the screen, then reads the pixels
        // back. The camera's target and the active render texture are cleared afterwards so normal
        // rendering resumes, and both textures are destroyed once the JPG is encoded.
        RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 16);
        cam.targetTexture = rt;
        RenderTexture.active = rt;
        cam.Render();
        Texture2D screenshot = new Texture2D(Screen.width, Screen.height);
        screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        RenderTexture.active = null;
        cam.targetTexture = null;
        byte[] jpg = screenshot.EncodeToJPG(25);
        Destroy(rt);
        Destroy(screenshot);
        return jpg;
    }

    /// <summary>
    /// The order of steps matters: building parts are placed before the pump pass, because that
    /// pass looks up pumps that the placed parts contain. Loose objects are spawned after that, and
    /// OnLoad fires last so listeners see the restored world. Each ES3.Load with a default returns
    /// the default when the key is absent, so a missing section restores nothing.
    /// </summary>
    private void LoadGlobal()
    {
        // The in-game date is only set when one was saved, otherwise the sky keeps its current
        // time.
        if(ES3.KeyExists("Date"))
        {
            EnviroSkyMgr.instance.SetTime(ES3.Load<DateTime>("Date"));
        }

        try
        {
            // A CharacterController can override a direct change to transform.position, so it is
            // turned off for the teleport and turned back on afterwards.
            SUPERCharacterAIO.instance.GetComponent<CharacterController>().enabled = false;
            SUPERCharacterAIO.instance.transform.position =
            ES3.Load("Player Position", SUPERCharacterAIO.instance.transform.position);
            SUPERCharacterAIO.instance.GetComponent<CharacterController>().enabled = true;
        }
        catch
        {
            // If the teleport throws, the controller is still turned back on so the player is not
            // left unable to move.
            if (SUPERCharacterAIO.instance)
            {
                SUPERCharacterAIO.instance.GetComponent<CharacterController>().enabled = true;
            }
        }

        // Passes the current value as the default, so a save without "Money" leaves the balance as
        // it is.
        MoneyUI.instance.targetCount = ES3.Load("Money", MoneyUI.instance.targetCount);

        List<BuildingPart.SaveSettings> buildingParts = ES3.Load("BuildingParts", new List<BuildingPart.SaveSettings>());
        for (int i = 0; i < buildingParts.Count; i++)
        {
            try
            {
                var data = buildingParts[i];
                // Rebuilds each part from its stored identifier and its position, rotation and
                // scale. The checks below then copy generic stored fields into whichever
                // components the placed part contains.
                BuildingPart buildingPart = BuildingManager.Instance.PlaceBuildingPart(BuildingManager.Instance.GetBuildingPartByIdentifier(data.Identifier), data.Position, data.Rotation, data.Scale, false);

                if (buildingPart.GetComponentInChildren<UpgradeablePump>())
                {
                    // The first pump is unlocked before currentUpgrade is set, and OnUpgraded is
                    // called after the level is assigned so it applies the loaded value.
                    if (data.IsUnlocked && buildingPart.GetComponentInChildren<UpgradeablePump>().firstPump)
                    {
                        buildingPart.GetComponentInChildren<UpgradeablePump>().firstPump.OnUnlocked();
                    }

                    buildingPart.GetComponentInChildren<UpgradeablePump>().currentUpgrade = data.Upgrade;
                    buildingPart.GetComponentInChildren<UpgradeablePump>().OnUpgraded(true);
                }

                if (buildingPart.GetComponentInChildren<Shelf>())
                {
                    // When no grocery list was stored, the shelf keeps its prefab list instead of
                    // receiving null.
                    if (data.GroceryDatas != null)
                    {
                        buildingPart.GetComponentInChildren<Shelf>().groceryObjects = data.GroceryDatas;
                    }

                    // boolData and intData are generic slots: for a shelf they hold cashierCanFill
                    // and the selected item index.
                    buildingPart.GetComponentInChildren<Shelf>().cashierCanFill = data.boolData;
                    buildingPart.GetComponentInChildren<Shelf>().selectedItemIndex = data.intData;
                }

                if(buildingPart.GetComponentInChildren<VendingMachine>() && data.GroceryDatas != null)
                {
                    buildingPart.GetComponentInChildren<VendingMachine>().itemsInside = data.GroceryDatas;
                }

                if (buildingPart.GetComponentInChildren<Durability>())
                {
                    float d = data.floatData;
                    // A stored durability of 0 or less counts as unset and means full health. For
                    // example, floatData 0 with maxDurability 100 restores 100.
                    if (d <= 0) d = buildingPart.GetComponentInChildren<Durability>().maxDurability;
                    buildingPart.GetComponentInChildren<Durability>().durability = d;
                }

                if (buildingPart.GetComponentInChildren<Sign>())
                {
                    buildingPart.GetComponentInChildren<Sign>().text = data.stringData;
                }

                // This is an else-if chain, so intData goes only to the first dispenser or bin
                // type found. A part holding both a soap and a paper-towel dispenser would only
                // set the soap count.
                if (buildingPart.GetComponentInChildren<ToiletPaperDispenser>()) buildingPart.GetComponentInChildren<ToiletPaperDispenser>().remaining = data.intData;
                else if (buildingPart.GetComponentInChildren<SoapDispenser>()) buildingPart.GetComponentInChildren<SoapDispenser>().remaining = data.intData;
                else if (buildingPart.GetComponentInChildren<PaperTowelDispenser>()) buildingPart.GetComponentInChildren<PaperTowelDispenser>().remaining = data.intData;
                else if (buildingPart.GetComponentInChildren<AirFreshenerDispenser>()) buildingPart.GetComponentInChildren<AirFreshenerDispenser>().remaining = data.intData;
                else if (buildingPart.GetComponentInChildren<TrashBin>()) buildingPart.GetComponentInChildren<TrashBin>().amount = data.intData;
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }

        // Pumps in this dictionary are matched to live pumps, including ones just created by
        // building parts, by distance, not by exact position.
        var upgradeablePumps = ES3.Load("UpgradeablePumps", new Dictionary<Vector3, int>());
        foreach (KeyValuePair< Vector3, int> pair in upgradeablePumps)
        {
            try
            {
                for (int i = 0; i < UpgradeablePump.upgradeablePumps.Count; i++)
                {
                    var pump = UpgradeablePump.upgradeablePumps[i];
                    // Accepts the first pump within 1 unit of the saved position, so a pump at (0,
                    // 0, 0.5) matches a key at (0, 0, 0). The break stops after one match, so each
                    // saved entry restores at most one pump.
                    if (Vector3.Distance(pump.transform.position, pair.Key) <= 1)
                    {
                        // Every stored pump had an unlocked or absent first pump when saved, so
                        // the unlock is reapplied here before the upgrade level.
                        if (pump.firstPump)
                        {
                            pump.firstPump.OnUnlocked();
                        }
                        pump.currentUpgrade = pair.Value;
                        pump.OnUpgraded(true);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }

        var boxes = ES3.Load("BoxSaveDatas", new List<BoxSaveData>());
        foreach (var boxData in boxes)
        {
            try
            {
                var order = OrderManager.instance.GetOrder(boxData.name);
                if (order != null)
                {
                    // Spawned one unit above the saved position, which gives the box room to
                    // settle instead of starting inside whatever it rested on.
                    var cardboard = Instantiate(GameManager.instance.cardboardBoxObject, boxData.position + Vector3.up, Quaternion.identity);
                    cardboard.AddComponent<Box>().Initialize(order, boxData.amount);
                    cardboard.GetComponent<Box>().upgradeLevel = boxData.upgradeLevel;
                    cardboard.GetComponent<Box>().durability = boxData.durability;
                    // A selfDurability of 0 or less keeps the prefab's Durability value.
                    if(boxData.selfDurability > 0)
                    {
                        cardboard.GetComponent<Durability>().durability = boxData.selfDurability;
                    }
                    cardboard.GetComponent<Pickable>().pickableName = order.name;
                    cardboard.GetComponent<Pickable>().pickableType = boxData.pickableType;
                    // Only buildable boxes get a building part, looked up by the order's name.
                    if (boxData.pickableType == PickableType.Buildable)
                    {
                        cardboard.GetComponent<Pickable>().buildingPart = BuildingManager.Instance.GetBuildingPartByName(order.name);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }

        // Groceries are spawned from their order's prefab with identity rotation, because only the
        // name and position are stored.
        List<GrocerySaveData> groceryDatas = ES3.Load("GrocerySaveDatas", new List<GrocerySaveData>());
        foreach (var data in groceryDatas)
        {
            try
            {
                Order order = OrderManager.instance.GetOrder(data.name);
                if (order != null)
                {
                    GameObject spawned = Instantiate(order.spawnObject, data.position, Quaternion.identity);
                    // The position check runs a second after spawning, giving the object time to
                    // settle first.
                    StartCoroutine(CheckGroceryPosition(spawned));
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }

        var equippables = ES3.Load("EquippableSaveDatas", new List<EquippableSaveData>());
        foreach (var eData in equippables)
        {
            try
            {
                Order order = OrderManager.instance.GetOrder(eData.name);
                if (order != null)
                {
                    GameObject spawned = Instantiate(order.spawnObject, eData.position, Quaternion.identity);
                    // Assumes the spawned prefab has an Equippable. Without one the call throws,
                    // and the catch logs the entry and skips it.
                    spawned.GetComponent<Equippable>().durability = eData.durability;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }

        var cars = ES3.Load("CarSaveDatas", new List<CarSaveData>());
        foreach (var carData in cars)
        {
            try
            {
                // A name no longer found in the gallery skips that car.
                var galleryCar = GalleryManager.instance.GetGalleryCar(carData.name);
                if (galleryCar != null)
                {
                    CarStatus car = Instantiate(galleryCar.spawnObject.gameObject, carData.position, carData.rotation).GetComponent<CarStatus>();
                    car.ownedByPlayer = true;
                    car.header = carData.header;
                    car.overridePrice = carData.price;
                    // ChangeSellStatus is called only when the car was on sale, which restores its
                    // listing through the car's own method.
                    if(carData.isOnSale)
                    {
                        car.ChangeSellStatus();
                    }
                    car.details = carData.details;
                    car.purchasePrice = carData.purchasePrice;
                    if (car.GetComponent<PlayerCar>())
                    {
                        car.GetComponent<PlayerCar>().fuel = carData.fuel;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }

        // Computer parts with a Rigidbody are held in place for half a second after spawning so
        // physics does not knock them away from their saved pose.
        var cpSaves = ES3.Load("ComputerPartSaveDatas", new List<ComputerPartSaveData>());
        foreach (var data in cpSaves)
        {
            try
            {
                Order order = OrderManager.instance.GetOrder(data.name);
                if (order != null)
                {
                    if (order.spawnObject)
                    {
                        GameObject spawned = Instantiate(order.spawnObject, data.position, data.rotation);
                        if (spawned.GetComponent<Rigidbody>())
                        {
                            StartCoroutine(StableTo(spawned.GetComponent<Rigidbody>(), data.position, data.rotation));
                        }
                    }
                    else
                    {
                        Debug.LogError(order.name + "'s spawnObject null");
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }

        // Chairs spawn from their order's prefab at the stored pose, with no further state
        // restored.
        var chairs = ES3.Load("ChairSaveDatas", new List<ChairSaveData>());
        foreach (var data in chairs)
        {
            try
            {
                Order order = OrderManager.instance.GetOrder(data.name);
                if (order != null)
                {
                    if (order.spawnObject)
                    {
                        GameObject spawned = Instantiate(order.spawnObject, data.position, data.rotation);
                    }
                    else
                    {
                        Debug.LogError(order.name + "'s spawnObject null");
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }

        var fuelCanDatas = ES3.Load("FuelCanSaveDatas", new List<FuelCanSaveData>());
        foreach (var data in fuelCanDatas)
        {
            try
            {
                // Fuel cans have no name stored and always spawn from GameManager's single fuelCan
                // prefab, with only the amount restored.
                Instantiate(GameManager.instance.fuelCan, data.position, data.rotation).GetComponent<FuelCan>().amount = data.amount;
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }

        // Decorations are rebuilt from their order by name, like chairs, at the stored pose.
        var decorationDatas = ES3.Load("DecorationSaveDatas", new List<DecorationSaveData>());
        foreach (var data in decorationDatas)
        {
            try
            {
                Order order = OrderManager.instance.GetOrder(data.name);
                if (order != null)
                {
                    if (order.spawnObject)
                    {
                        GameObject spawned = Instantiate(order.spawnObject, data.position, data.rotation);
                    }
                    else
                    {
                        Debug.LogError(order.name + "'s spawnObject null");
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }

        // Raised only after every section has been attempted, whether or not some entries failed.
        if (OnLoad != null) OnLoad.Invoke();
    }

    /// <summary>
    /// Pins the body to p and q for 0.5 seconds of fixed-step time by clearing its velocities and
    /// moving it each physics step. With a fixedDeltaTime of 0.02, that is about 25 steps.
    /// </summary>
    IEnumerator StableTo(Rigidbody rb, Vector3 p, Quaternion q)
    {
        float t = 0;
        while(t < 0.5f)
        {
            t += Time.fixedDeltaTime;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.MovePosition(p);
            rb.MoveRotation(q);
            yield return new WaitForFixedUpdate();
        }
    }

    IEnumerator CheckGroceryPosition(GameObject grocery)
    {
        // Uses scaled time, so the check waits longer while the game is paused.
        yield return new WaitForSeconds(1);
        if (grocery)
        {
            // Only the nearest station within 200 units is searched. If none is found, the grocery
            // stays where it spawned.
            StationManager near = StationManager.GetNearest(grocery.transform.position, 200);
            if (near)
            {
                foreach (var cashRegister in near.cashRegisters)
                {
                    for (int i = 0; i < cashRegister.enterPositionsParent.childCount; i++)
                    {
                        // A grocery within 1 unit of any register's enter position is moved to one
                        // unit above the cashier reference point, and the coroutine stops after
                        // the first such move.
                        if (Vector3.Distance(cashRegister.enterPositionsParent.GetChild(i).position, grocery.transform.position) < 1)
                        {
                            grocery.GetComponent<Rigidbody>().MovePosition(cashRegister.cashierPositionReference.position + Vector3.up);
                            yield break;
                        }
                    }
                }
            }
        }
    }
}
