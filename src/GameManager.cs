/*
 * Keeps one scene-wide instance that owns object pooling, night-time fog blending, pausing while
 * the menu is shown, debounced nav mesh rebuilds and floating emotes over characters. Awake starts
 * a coroutine that fills pools from the StationManager's prefab lists over several frames. Spawn
 * later hands out an inactive pooled copy or grows the pool. Every frame, Update eases the fog
 * toward night or day and sets Time.timeScale from the menu's visibility, and once the tutorial is
 * done a night event may queue a single mail after a delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AtmosphericHeightFog;
using Group3d.Notifications;

using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

using TMPro;

using Unity.AI.Navigation;

using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    #region Singleton

    public static GameManager instance;

    #endregion

    /// <summary>
    /// There is one Pool per prefab, matched by reference, and both Spawn overloads share it.
    /// Entries are added but never removed from these lists.
    /// </summary>
    private List<Pool> pools = new List<Pool>();

    #region Optimisation

    [Serializable]
    public class Pool
    {
        public GameObject reference;
        /// <summary>
        /// Holds every instance created from reference. An entry is free for reuse while it is
        /// inactive, and destroyed entries stay in the list as null and are skipped.
        /// </summary>
        public List<GameObject> poolObjects = new List<GameObject>();
    }

    #endregion

    public GameObject happyEmote;
    public GameObject loveEmote;
    public GameObject grossEmote;
    public GameObject sadEmote;
    public GameObject cardboardBoxObject;
    public GameObject cargoMan;
    public GameObject thief;
    public GameObject money;
    public GameObject fuelCan;
    public GameObject cigarette;
    public GameObject fire;

    #region Public References

    public NavMeshSurface navMeshSurface;

    public Transform houseItemPositionReference;
    public Transform houseBuyerSpawnPosition;
    public Transform warehouseItemPositionReference;
    public Transform[] carPositionReferences;
    public Sprite emptyStarIcon;
    public Sprite filledStarIcon;
    public UpgradeablePump marketUpgradeable;
    public UpgradeablePump wcUpgradeable;

    #endregion

    public static bool cracked;

    #region Unity Functions

    private void Awake()
    {
        instance = this;

        StartCoroutine(Optimisation());
    }

    private void Start()
    {
        if (Debug.isDebugBuild)
            Debug.ClearDeveloperConsole();

        if (MusicPlayer.instance)
            MusicPlayer.instance.Stop();

        // The handler is added here and never removed.
        EnviroSkyMgr.instance.OnNightTime += OnNightTime;
    }

    private void OnNightTime()
    {
        // No mail is sent until the tutorial is finished, and at most one is sent ever, because
        // the sender name is checked before queuing.
        if (!TutorialManager.instance.IsCompleted())
            return;

        if (MailManager.Contains("Drug Dealer"))
            return;

        StartCoroutine(DrugMail());
    }

    private IEnumerator DrugMail()
    {
        yield return new WaitForSeconds(10f);

        // Checked again after the wait, because the mail may have arrived during these ten
        // seconds, for example from a second night event.
        if (MailManager.Contains("Drug Dealer"))
            yield break;

        MailManager.OnGetEmail(new MailManager.Email()
        {
            from = "Drug Dealer",
            date = DateTime.Now,
            message = "Hey, how about making some money? I'm in the market at night, come and find me.",
        });
    }

    /// <summary>
    /// Prewarms pools one prefab at a time and yields to end of frame after each, so the
    /// Instantiate cost is spread out: 15 copies per customer and car, 20 per electric car, 2 per
    /// worker, then 2 police, 2 thieves, 4 cargo men and 5 money objects. A StationManager must
    /// already be in the scene when Awake runs.
    /// </summary>
    private IEnumerator Optimisation()
    {
        StationManager station = FindObjectOfType<StationManager>();

        foreach(GameObject go in station.stationCustomerObjects)
        {
            for (int i = 0; i < 15; i++)
                AddToPool(go, Vector3.zero, Quaternion.identity);

            yield return new WaitForEndOfFrame();
        }

        foreach (VehicleForSpawn vfs in station.stationCars)
        {
            for (int i = 0; i < 15; i++)
                AddToPool(vfs.vehicle, Vector3.zero, Quaternion.identity);

            yield return new WaitForEndOfFrame();
        }

        foreach (VehicleForSpawn vfs in station.stationElectricCars)
        {
            for (int i = 0; i < 20; i++)
                AddToPool(vfs.vehicle, Vector3.zero, Quaternion.identity);

            yield return new WaitForEndOfFrame();
        }

        foreach (HireableWorker worker in station.hireableWorkers)
        {
            for (int i = 0; i < 2; i++)
                AddToPool(worker.worker.gameObject, Vector3.zero, Quaternion.identity);

            yield return new WaitForEndOfFrame();
        }

        // For police

        for (int i = 0; i < 2; i++)
            AddToPool(station.stationPoliceObject, Vector3.zero, Quaternion.identity);

        yield return new WaitForEndOfFrame();

        for (int i = 0; i < 2; i++)
            AddToPool(thief, Vector3.zero, Quaternion.identity);

        yield return new WaitForEndOfFrame();

        for (int i = 0; i < 4; i++)
            AddToPool(cargoMan, Vector3.zero, Quaternion.identity);

        yield return new WaitForEndOfFrame();

        for (int i = 0; i < 5; i++)
            AddToPool(money, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Finds or creates the Pool whose reference is this prefab, then adds a fresh copy and
    /// deactivates it, so the returned object is inactive and ready for reuse. If the prefab is
    /// saved active, the copy's Awake and OnEnable run once before SetActive(false).
    /// </summary>
    private GameObject AddToPool(GameObject go, Vector3 p, Quaternion q)
    {
        Pool targetPool = null;

        for (int i = 0; i < pools.Count; i++)
        {
            if (pools[i].reference == go)
                targetPool = pools[i];
        }

        if (targetPool == null)
        {
            targetPool = new Pool();
            targetPool.reference = go;

            pools.Add(targetPool);
        }

        GameObject o = Instantiate(go, p, q);

        targetPool.poolObjects.Add(o);

        o.SetActive(false);

        return o;
    }

    private GameObject AddToPool(GameObject go, Transform p)
    {
        Pool targetPool = null;

        for (int i = 0; i < pools.Count; i++)
        {
            if (pools[i].reference == go)
                targetPool = pools[i];
        }

        if (targetPool == null)
        {
            targetPool = new Pool();
            targetPool.reference = go;

            pools.Add(targetPool);
        }

        GameObject o = Instantiate(go, p);

        targetPool.poolObjects.Add(o);

        o.SetActive(false);

        return o;
    }

    /// <summary>
    /// Returns the first non-null pooled copy of go that is inactive in the hierarchy, moved to p
    /// and q and activated. Only when none is free does it grow the pool. A copy becomes available
    /// again as soon as it is deactivated, so deactivation is what returns an object to the pool.
    /// </summary>
    public GameObject Spawn(GameObject go, Vector3 p, Quaternion q)
    {
        for (int i = 0; i < pools.Count; i++)
        {
            if (pools[i].reference == go)
            {
                for (int i1 = 0; i1 < pools[i].poolObjects.Count; i1++)
                {
                    if (pools[i].poolObjects[i1] && !pools[i].poolObjects[i1].activeInHierarchy)
                    {
                        pools[i].poolObjects[i1].transform.position = p;
                        pools[i].poolObjects[i1].transform.rotation = q;

                        // The Rigidbody pose is set as well, so physics starts from the new spot
                        // rather than from where the object was last disabled.
                        if (pools[i].poolObjects[i1].GetComponent<Rigidbody>())
                        {
                            pools[i].poolObjects[i1].GetComponent<Rigidbody>().position = p;
                            pools[i].poolObjects[i1].GetComponent<Rigidbody>().rotation = q;
                        }

                        pools[i].poolObjects[i1].SetActive(true);

                        return pools[i].poolObjects[i1];
                    }
                }
            }
        }

        GameObject o = AddToPool(go, p, q);
        o.SetActive(true);
        return o;
    }

    /// <summary>
    /// Parents a free copy under p, resets its local position and rotation to the prefab's own
    /// local values, and activates it. Here a copy counts as free only when it was deactivated
    /// itself (activeSelf), not merely hidden by an inactive parent.
    /// </summary>
    public GameObject Spawn(GameObject go, Transform p)
    {
        for (int i = 0; i < pools.Count; i++)
        {
            if (pools[i].reference == go)
            {
                for (int i1 = 0; i1 < pools[i].poolObjects.Count; i1++)
                {
                    if (pools[i].poolObjects[i1] && !pools[i].poolObjects[i1].activeSelf)
                    {
                        pools[i].poolObjects[i1].transform.SetParent(p, false);
                        pools[i].poolObjects[i1].transform.localPosition = go.transform.localPosition;
                        pools[i].poolObjects[i1].transform.localEulerAngles = go.transform.localEulerAngles;
                        pools[i].poolObjects[i1].SetActive(true);

                        return pools[i].poolObjects[i1];
                    }
                }
            }
        }

        GameObject o = AddToPool(go, p);
        o.SetActive(true);
        return o;
    }

    #endregion

    #region Unity Functions

    private void Update()
    {
        // Moves timeOfDay toward 1 at night and 0 by day by a frame-rate-scaled fraction of the
        // gap. At 60 fps, 2 × 0.0167 ≈ 0.033, so about 3% of the remaining distance closes each
        // frame. While paused, deltaTime is 0 and the fog holds still.
        if (EnviroSkyMgr.instance.IsNight())
        {
            heightFogGlobal.timeOfDay = Mathf.Lerp(heightFogGlobal.timeOfDay, 1, Time.deltaTime * 2f);
        }
        else
        {
            heightFogGlobal.timeOfDay = Mathf.Lerp(heightFogGlobal.timeOfDay, 0, Time.deltaTime * 2f);
        }

        // Pausing follows the menu object every frame: time stops whenever the menu is shown and
        // runs at normal speed otherwise. Any other code that sets timeScale is therefore
        // overridden on the next frame.
        if (UIManager.instance.menuObject.activeSelf)
        {
            if (Time.timeScale != 0f)
                Time.timeScale = 0f;
        }
        else
        {
            if (Time.timeScale != 1f)
                Time.timeScale = 1f;
        }
    }

    #endregion

    public HeightFogGlobal heightFogGlobal;

    #region Additional Functions

    /// <summary>
    /// Debounces rebuilds: each call restarts a 0.3 second timer, so a burst of calls produces a
    /// single UpdateNavMesh after the last one.
    /// </summary>
    public void UpdateNavmesh()
    {
        if (IsInvoking("DelayedInvokeNavmesh"))
            CancelInvoke("DelayedInvokeNavmesh");

        Invoke("DelayedInvokeNavmesh", 0.3f);
    }

    private void DelayedInvokeNavmesh()
    {
        // Skipped when no surface is assigned or it holds no baked data to update.
        if (navMeshSurface && navMeshSurface.navMeshData != null)
            navMeshSurface.UpdateNavMesh(navMeshSurface.navMeshData);
    }

    #endregion

    public enum EmoteType
    {
        Happy,
        Love,
        Gross,
        Sad
    }

    /// <summary>
    /// Spawns the matching emote two units above the target, parented to it so it follows, and
    /// turned to face the main camera from that point. The emote is destroyed after three seconds,
    /// and values outside the four enum members do nothing.
    /// </summary>
    public void Emote(Transform target, EmoteType emoteType)
    {
        Vector3 offset = Vector3.up * 2;

        switch (emoteType)
        {
            case EmoteType.Happy:
                Destroy(Instantiate(happyEmote, target.transform.position + offset, Quaternion.LookRotation(Camera.main.transform.position - target.transform.position - offset), target), 3f);
                break;
            case EmoteType.Love:
                Destroy(Instantiate(loveEmote, target.transform.position + offset, Quaternion.LookRotation(Camera.main.transform.position - target.transform.position - offset), target), 3f);
                break;
            case EmoteType.Gross:
                Destroy(Instantiate(grossEmote, target.transform.position + offset, Quaternion.LookRotation(Camera.main.transform.position - target.transform.position - offset), target), 3f);
                break;
            case EmoteType.Sad:
                Destroy(Instantiate(sadEmote, target.transform.position + offset, Quaternion.LookRotation(Camera.main.transform.position - target.transform.position - offset), target), 3f);
                break;
            default:
                break;
        }
    }
}
