/*
 * Lets the player repair or upgrade a station object by holding the interact key with the hammer,
 * and refills a held fuel can when showFuel is set. Interact tries a fuel refill first, then
 * checks occupancy, usability, tutorial gating and money before starting Hold. A full hold charges
 * GetPrice, raises currentUpgrade and runs Upgrading, which plays the hammer and camera motion and
 * then calls OnUpgraded to switch the visible stage. Outside save loading, OnUpgraded also
 * schedules AfterUpgrade to re-snap nearby building parts, grants experience and resets
 * durability. Enabled instances sit in static lists, and Show writes prompt text that Hide clears
 * 0.1 s later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EasyBuildSystem.Features.Runtime.Buildings.Socket;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;

using EasyBuildSystem.Features.Runtime.Bases;
using System.Linq;
using SUPERCharacter;
using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using Group3d.Notifications;
using UnityEngine.Localization.Settings;

public class UpgradeablePump : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Holds only the enabled instances that have manualSave set.
    /// </summary>
    public static List<UpgradeablePump> upgradeablePumps = new List<UpgradeablePump>();

    /// <summary>
    /// Holds every enabled instance and is scanned by IsUpgradePumpCompleted.
    /// </summary>
    public static List<UpgradeablePump> upgradeablePumpsAll = new List<UpgradeablePump>();

    /// <summary>
    /// One stage per level, where index currentUpgrade is the visible stage, so currentUpgrade is
    /// meant to stay from 0 to Length - 1.
    /// </summary>
    public PumpUpgrade[] pumpUpgrades;
    public int currentUpgrade;

    public GasPump firstPump;

    public bool updateNavmesh;

    /// <summary>
    /// Charged only at level 0 when firstIsRepair is set. Every other step uses upgradePrice scaled
    /// by level.
    /// </summary>
    public int repairPrice = 300;
    public int upgradePrice = 500;
    public bool firstIsRepair = false;

    public string upgradeName = "Default";

    public bool showFuel;

    public bool manualSave;

    public BuildingPart[] buildingPartsToBreak;
    public float buildingPartRange = 20;

    public Transform tpWhenStuckReference;

    /// <summary>
    /// Limits the "You need Hammer" notification to once every 15 seconds.
    /// </summary>
    float lastNotifyTime;

    private void OnEnable()
    {
        if (manualSave)
            upgradeablePumps.Add(this);

        upgradeablePumpsAll.Add(this);

        CheckMeshCollider();
    }
    private void OnDisable()
    {
        if (manualSave)
            upgradeablePumps.Remove(this);

        upgradeablePumpsAll.Remove(this);
    }
    void Update()
    {
        // Runs every 30th frame, about twice a second at 60 fps, instead of every frame.
        if (Time.frameCount % 30 == 0)
        {
            CheckMeshCollider();
        }
    }

    void CheckMeshCollider()
    {
        // Acts when there is no BuildingPart parent or that part is placed. The true argument
        // includes colliders on inactive children, and every disabled mesh and box collider is
        // re-enabled.
        if (!GetComponentInParent<BuildingPart>() || GetComponentInParent<BuildingPart>().State == BuildingPart.StateType.PLACED)
        {
            var meshColliders = GetComponentsInChildren<MeshCollider>(true);
            foreach (var collider in meshColliders)
            {
                if (!collider.enabled)
                    collider.enabled = true;
            }
            var boxColliders = GetComponentsInChildren<BoxCollider>(true);
            foreach (var collider in boxColliders)
            {
                if (!collider.enabled)
                    collider.enabled = true;
            }
        }
    }

    bool Can()
    {
        // Returns true once the tutorial is completed. Before that, it returns true only for the
        // object whose name matches the active step, e.g. "Pump" while RepairPump or UpgradePump
        // is active, and false for "Roof".
        if (!TutorialManager.instance.IsCompleted())
            if (!(TutorialManager.instance.IsActive(TutorialType.RepairMarket) && upgradeName == "Market"))
                if (!(TutorialManager.instance.IsActive(TutorialType.RepairPump) && upgradeName == "Pump"))
                    if (!(TutorialManager.instance.IsActive(TutorialType.RepairRoof) && upgradeName == "Roof"))
                        if (!(TutorialManager.instance.IsActive(TutorialType.RepairWC) && upgradeName == "WC"))
                            if (!(TutorialManager.instance.IsActive(TutorialType.UpgradeWC) && upgradeName == "WC"))
                                if (!(TutorialManager.instance.IsActive(TutorialType.UpgradePump) && upgradeName == "Pump"))
                                    return false;
        return true;
    }
    /// <summary>
    /// Marks the UpgradePump tutorial complete as a side effect when the first enabled "Pump" above
    /// level 0 is found.
    /// </summary>
    public static bool IsUpgradePumpCompleted()
    {
        for (int i = 0; i < upgradeablePumpsAll.Count; i++)
        {
            if (upgradeablePumpsAll[i].upgradeName == "Pump" && upgradeablePumpsAll[i].currentUpgrade > 0)
            {
                TutorialManager.instance.Complete(TutorialType.UpgradePump);
                return true;
            }
        }
        return false;
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }
    public bool IsNotFull()
    {
        // With 3 stages, upgrading is possible at levels 0 and 1 and stops at 2.
        return pumpUpgrades.Length - 1 > currentUpgrade;
    }
    /// <summary>
    /// Requires the component to be enabled and not at its last stage, any linked firstPump to be
    /// unlocked, and any parent Durability to be undamaged.
    /// </summary>
    bool canUse()
    {
        if (enabled)
            if (IsNotFull())
            {
                if (firstPump == null || firstPump.isUnlocked)
                {
                    if (!GetComponentInParent<Durability>() || !GetComponentInParent<Durability>().IsDamaged())
                    {
                        return true;
                    }
                }
            }

        return false;
    }
    public bool Usable()
    {
        // && binds tighter than ||, so this reads as (showFuel and a refill is possible) or (hands
        // empty and either upgradeable or holding a child GasPump).
        return showFuel && canTakeFuel() || !Pickable.current && (canUse() || GetComponentInChildren<GasPump>());
    }
    bool Occupied()
    {
        if (GetComponentInChildren<GasPump>() && GetComponentInChildren<GasPump>().IsActive())
            return true;
        return false;
    }
    bool canTakeFuel()
    {
        StationManager s = StationManager.GetNearest(transform.position, 1000);
        // Needs a held FuelCan below 100 and more than 5 fuel at the nearest station within 1000
        // units. The station is read last, only after the can checks pass.
        return Pickable.current && Pickable.current.GetComponent<FuelCan>() && Pickable.current.GetComponent<FuelCan>().amount < 100 && s.fuel > 5;
    }
    public void Interact()
    {
        // A refill takes a flat 5 fuel and sets the can to 100 whatever it held, e.g. a can at 40
        // becomes 100 and a station at 50 drops to 45.
        if (canTakeFuel())
        {
            StationManager s = StationManager.GetNearest(transform.position, 1000);
            s.fuel -= 5;
            Pickable.current.GetComponent<FuelCan>().amount = 100;
            return;
        }

        if (Occupied())
            return;
        if (!canUse())
            return;

        if (Hammer.Active() && !Demo_FirstPersonCamera.lookDown)
        {
            if (!Can())
                return;

            // Only checks the balance here. The money is deducted in Hold after the key has been
            // held for the full time.
            if (MoneyUI.instance.targetCount >= GetPrice())
            {
                StartCoroutine(Hold());
            }
            else
            {
                Notifications.Send
                    (LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money")
                    , NotificationType.Info
                    , null);
            }
        }
        else
        {
            // Reached without the hammer, or while lookDown is true, which Upgrading sets during
            // its animation.
            if (Time.time > lastNotifyTime + 15)
            {
                lastNotifyTime = Time.time;
                Notifications.Send
                    (LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need Hammer")
                    , NotificationType.Info
                    , null);
            }
        }
    }

    int GetPrice()
    {
        // Example with multiplier 1.5: a repair at level 0 with repairPrice 300 costs 450.
        // Otherwise upgradePrice 500 at level 1 with multiplier 1 gives 500 × 2 = 1000.
        if (currentUpgrade <= 0 && firstIsRepair)
            return Mathf.RoundToInt(repairPrice * DifficultyManager.instance.GetOrderMultiplier());
        else
            return Mathf.RoundToInt(upgradePrice * (currentUpgrade + 1) * DifficultyManager.instance.GetOrderMultiplier());
    }
    /// <summary>
    /// Shared hold progress from 0 to 1, also shown on the interaction slider.
    /// </summary>
    float t;
    IEnumerator Hold()
    {
        t = 0;

        // t grows by deltaTime, so a full hold takes about one second. Releasing the key early
        // leaves t below 1, so nothing is charged.
        while (t < 1f && Input.GetKey(InteractKey()))
        {
            t += Time.deltaTime * 1f;
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }

        // Resets the slider whether or not the hold finished.
        UIManager.instance.interactionSlider.value = 0;

        if (t >= 1f)
        {
            // Price and sound are chosen before currentUpgrade++, so they match the repair or
            // upgrade shown in the prompt.
            MoneyUI.instance.targetCount -= GetPrice();
            if (VFXManager.instance)
                VFXManager.instance.OnPoof(transform.position + Vector3.up);
            if (currentUpgrade <= 0 && firstIsRepair)
                SoundManager.instance.PlaySound(SoundManager.SoundType.Repair);
            else
                SoundManager.instance.PlaySound(SoundManager.SoundType.Upgrade);

            // Raised before Upgrading runs, so OnUpgraded and the tutorial checks see the new
            // level.
            currentUpgrade++;
            Hide();
            StartCoroutine(Upgrading());
        }
    }

    IEnumerator Upgrading()
    {
        // Stores the current camera rotation before the camera is made to look down while the
        // hammer swings.
        Demo_FirstPersonCamera.instance.returnRotation = Demo_FirstPersonCamera.instance.m_CameraTargetRot;
        Demo_FirstPersonCamera.lookDown = true;

        Hammer.instance.animator.SetTrigger("Attack");
        // The stage switch happens 0.5 s into the swing, then the camera is centered for another
        // 0.5 s.
        yield return new WaitForSeconds(0.5f);
        OnUpgraded(false);
        Demo_FirstPersonCamera.lookDown = false;
        Demo_FirstPersonCamera.lookCenter = true;

        yield return new WaitForSeconds(.5f);
        Demo_FirstPersonCamera.lookCenter = false;

        if (upgradeName == "Market")
            TutorialManager.instance.Complete(TutorialType.RepairMarket);
        else if (upgradeName == "Roof")
            TutorialManager.instance.Complete(TutorialType.RepairRoof);
        else if (upgradeName == "WC")
            TutorialManager.instance.Complete(TutorialType.RepairWC);
        // The WC upgrade step needs level 2 or more, because a WC's first step is the repair.
        if (upgradeName == "WC" && currentUpgrade > 1)
            TutorialManager.instance.Complete(TutorialType.UpgradeWC);
        else if (upgradeName == "Pump" && currentUpgrade > 0)
            TutorialManager.instance.Complete(TutorialType.UpgradePump);


    }

    /// <summary>
    /// Picks the closest socket within 20 units that has a snapping offset for the part. Returns
    /// null when none qualify.
    /// </summary>
    BuildingSocket GetNearestSocket(List<BuildingSocket> sockets, BuildingPart part)
    {
        float minDist = 20;
        BuildingSocket socket = null;
        foreach (var s in sockets)
        {
            float d = Vector3.Distance(s.transform.position, part.transform.position);

            if (d < minDist)
            {
                if (s.GetOffset(part) != null)
                {
                    socket = s;
                    minDist = d;
                }
            }
        }
        // Removing the chosen socket from the caller's list means each socket takes at most one
        // part per AfterUpgrade pass.
        if (sockets.Contains(socket))
            sockets.Remove(socket);
        return socket;
    }

    /// <summary>
    /// fromsave true restores the stage silently during loading. False also re-snaps parts, grants
    /// experience, resets durability and uses the held item.
    /// </summary>
    public void OnUpgraded(bool fromsave)
    {
        try
        {
            int i = 0;
            // Deactivates the objects of every stage other than the current one. Because the
            // current stage is activated afterwards, an object listed in two stages ends up
            // active.
            foreach (var item in pumpUpgrades)
            {
                foreach (var enableObject in item.enableObjects)
                {
                    if (enableObject.activeSelf && i != currentUpgrade)
                    {
                        enableObject.SetActive(false);
                    }
                }
                i++;
            }

            // Throws if currentUpgrade is outside pumpUpgrades. The catch below logs the error.
            foreach (var item in pumpUpgrades[currentUpgrade].enableObjects)
            {
                item.SetActive(true);
            }

            if (updateNavmesh)
                GameManager.instance.UpdateNavmesh();

            if (!fromsave)
                Invoke(nameof(AfterUpgrade), .1f);

            // Tests a 1-unit sphere one unit above the player against the Terrain and
            // PW_Object_Medium layers. The controller is disabled around the move so that
            // assigning the position takes effect.
            if (Physics.CheckSphere(SUPERCharacterAIO.instance.transform.position + Vector3.up, 1f, LayerMask.GetMask("Terrain", "PW_Object_Medium")))
            {
                if (tpWhenStuckReference && !fromsave)
                {
                    SUPERCharacterAIO.instance.GetComponent<CharacterController>().enabled = false;
                    SUPERCharacterAIO.instance.transform.position = tpWhenStuckReference.position;
                    SUPERCharacterAIO.instance.GetComponent<CharacterController>().enabled = true;
                }
            }

            if (!fromsave)
            {
                // Each live upgrade grants 31 experience and sets any parent Durability to 100.
                ReputationManager.instance.OnGainExp(31, "Upgrade Point");
                if (GetComponentInParent<Durability>())
                    GetComponentInParent<Durability>().durability = 100;
            }
            else
            {

                // On load, marks the tutorial steps this level implies as completed, since
                // Upgrading does not run.
                if (upgradeName == "WC" && currentUpgrade > 1)
                {
                    TutorialManager.instance.Complete(TutorialType.UpgradeWC);
                    TutorialManager.instance.Complete(TutorialType.RepairWC);
                }
                else if (upgradeName == "Pump" && currentUpgrade > 0)
                {
                    TutorialManager.instance.Complete(TutorialType.UpgradePump);
                }

            }

            if (!fromsave && PlayerEquipment.instance.GetCurrent())
                PlayerEquipment.instance.GetCurrent().OnUse();
        }
        catch (System.Exception e)
        {
            // Any exception skips the remaining steps, such as the navmesh update or the
            // experience gain.
            Debug.LogError(e.StackTrace + " " + e.Message);
        }
    }

    /// <summary>
    /// Runs 0.1 s after a live upgrade and leaves building parts alone when loading.
    /// </summary>
    void AfterUpgrade()
    {
        // A copy, so GetNearestSocket removes sockets from this pass's list and not from the
        // manager's registry.
        List<BuildingSocket> sockets = BuildingManager.Instance.RegisteredBuildingSockets.ToList();

        if (buildingPartsToBreak.Length > 0)
            foreach (var item in buildingPartsToBreak)
            {
                foreach (var part in BuildingManager.Instance.RegisteredBuildingParts.ToArray())
                {
                    // Matches registered parts by the identifier of each listed part, within
                    // buildingPartRange of this object, and snaps each match to its nearest free
                    // socket.
                    if (part.GetGeneralSettings.Identifier == item.GetGeneralSettings.Identifier)
                        if (Vector3.Distance(transform.position, part.transform.position) < buildingPartRange)
                        {
                            BuildingSocket socket = GetNearestSocket(sockets, part);
                            if (socket)
                            {
                                BuildingSocket.SnappingPointSettings offset = socket.GetOffset(part);
                                if (offset != null)
                                    socket.Snap(part, offset, Vector3.zero);
                            }
                        }
                }
            }
    }

    /// <summary>
    /// Checks in order: tutorial lock, which only shows text while the hammer is held, then hammer
    /// with usable state, then a pending repair with empty hands, then fuel. Each branch
    /// reschedules Hide, so the text stays while Show is called again within 0.1 s.
    /// </summary>
    public void Show()
    {
        if (!Can())
        {
            if (Hammer.Active())
            {
                UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need to complete tutorial first");
                if (IsInvoking("Hide"))
                    CancelInvoke("Hide");
                Invoke("Hide", .1f);
            }
            return;
        }
        if (Hammer.Active() && canUse())
        {
            // An upgrade is refused while the child GasPump is active with a customer.
            if (Occupied())
            {
                UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not upgradeable while occupied by customer");
                if (IsInvoking("Hide"))
                    CancelInvoke("Hide");
                Invoke("Hide", .1f);
                return;
            }

            if (currentUpgrade <= 0 && firstIsRepair)
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Repair"), InteractKey().ToString()) + string.Format("\n{0}$", GetPrice());
            }

            else
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Upgrade"), InteractKey().ToString()) + string.Format("\n{0}$", GetPrice());

            if (IsInvoking("Hide"))
                CancelInvoke("Hide");
            Invoke("Hide", .1f);
        }
        else if (currentUpgrade <= 0 && firstIsRepair && Pickable.current == null)
        {
            UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need Hammer");
            if (IsInvoking("Hide"))
                CancelInvoke("Hide");
            Invoke("Hide", .1f);
        }
        else if (showFuel)
        {
            if (canTakeFuel())
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Fill"), InteractKey().ToString());
            }
            else
            {
                StationManager s = StationManager.GetNearest(transform.position, 1000);
                // Shows the nearest station's fuel and its maximum to two decimals.
                UIManager.instance.interactText.text = "%" + s.fuel.ToString("F2") + " / %" + s.maxFuel.ToString("F2");
            }
            if (IsInvoking("Hide"))
                CancelInvoke("Hide");
            Invoke("Hide", .1f);
        }

        GasPump g = GetComponentInChildren<GasPump>();

        if (g && !Hammer.Active())
        {
            // Second line with the child GasPump's speed and price multipliers, shown only without
            // the hammer.
            UIManager.instance.secondInteractText.text = ">>x" + g.speedMultiplier.ToString("F2") + "  $x" + g.priceMultiplier.ToString("F2");
            if (IsInvoking("HideSecond"))
                CancelInvoke("HideSecond");
            Invoke("HideSecond", .1f);
        }
    }
    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
    void HideSecond()
    {
        UIManager.instance.secondInteractText.text = "";
    }
    /// <summary>
    /// Clears any text whose pending Hide or HideSecond would no longer run once the object is
    /// destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (IsInvoking("Hide"))
            Hide();
        if (IsInvoking("HideSecond"))
            HideSecond();
    }
}
