/*
 * A station pump unit that starts locked. A player holding the hammer with enough money holds E to
 * pay unlockPrice and unlock it. It then claims up to attachCount free Pump slots from the nearest
 * StationManager, taking the nearest first. Each Pump slot records its owner in gasPump, so two
 * units never hold one slot. Each frame near the camera, Update writes every owned slot's fill
 * percent and payout to the closest info text, and it plays the audio while any car is filling.
 * Interact also takes back a nozzle drawn from this unit.
 */
using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using Group3d.Notifications;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using SUPERCharacter;
using EasyBuildSystem.Features.Runtime.Buildings.Part;

[System.Serializable]
public class Pump
{
    /// <summary>
    /// Owning unit; null means the slot is free for Attach to claim.
    /// </summary>
    public GasPump gasPump;
    public Transform pointReference;
    public Transform enterPositionReferencesForCar;
    public Transform exitPositionReferencesForCar;
    public Transform autoWashEnter;
    public Transform washEnter;
    public Transform repairEnter;
    public Transform inflateEnter;
    public StationCar currentCar;
    public UpgradeablePump upgradeablePump;
    /// <summary>
    /// With upgradeablePump set, the slot can be claimed only once currentUpgrade is at least this
    /// level.
    /// </summary>
    public int requiredLevel;
}
[System.Serializable]
public class PumpSide
{
    public Pump attachedPump;
}
public class GasPump : MonoBehaviour, IInteractable
{
    public bool isUnlocked;
    public int unlockPrice = 500;
    public GameObject unlockedVisualObject;
    public GameObject notUnlockedVisualObject;
    public Disableable disableable;
    public TextMeshPro[] infoTexts;
    AudioSource audioSource;
    /// <summary>
    /// Upper bound on claimed slots; fewer are taken if fewer are free and eligible.
    /// </summary>
    public int attachCount = 2;
    List<Pump> pumps = new List<Pump>();
    public StationCar.FuelType[] fuelTypes;
    public float speedMultiplier = 1;
    public float priceMultiplier = 1;
    /// <summary>
    /// True while any owned slot has a car.
    /// </summary>
    public bool IsActive()
    {
        foreach(var p in pumps)
        {
            if (p.currentCar)
            {
                return true;
            }
        }

        return false;
    }

    public void OnUnlocked()
    {
        // Guard so a second call does not repeat the visuals or re-attach.
        if (isUnlocked)return;
        isUnlocked = true;
        notUnlockedVisualObject.SetActive(false);
        unlockedVisualObject.SetActive(true);
        if (VFXManager.instance)
        {
            VFXManager.instance.OnPoof(transform.position + Vector3.up);
        }
        Attach();
    }

    /// <summary>
    /// Releases earlier claims, then runs attachCount greedy passes. Example: free slots at 3, 5
    /// and 8 units with attachCount 2 give 3, then 5, since the first is owned by then.
    /// </summary>
    void Attach()
    {
        foreach (var pump in pumps)
        {
            pump.gasPump = null;
        }
        pumps.Clear();
        for (int i = 0; i < attachCount; i++)
        {
            Pump selectedPump = null;
            float distance = Mathf.Infinity;
            foreach (var candidate in StationManager.GetNearest(transform.position, 200).pumps)
            {
                float d = Vector3.Distance(transform.position, candidate.pointReference.position);
                if (candidate.gasPump == null)
                {
                    if (candidate.upgradeablePump == null || candidate.upgradeablePump.currentUpgrade >= candidate.requiredLevel)
                    {
                        if (d < distance)
                        {
                            distance = d;
                            selectedPump = candidate;
                        }
                    }
                }
            }
            if (selectedPump != null)
            {
                pumps.Add(selectedPump);
                selectedPump.gasPump = this;
            }
        }
    }

    IEnumerator Start()
    {
        
        disableable = GetComponentInParent<Disableable>();
        audioSource = GetComponent<AudioSource>();
        if (GetComponentInParent<BuildingPart>())
        {
            // Waits until the building part is placed, so slots are chosen from its final
            // position.
            yield return new WaitUntil(() => GetComponentInParent<BuildingPart>().State == BuildingPart.StateType.PLACED);
        }
        if (isUnlocked)
        {
            Attach();
        }
    }

    /// <summary>
    /// Picks the text closest to the slot within 10 units, falling back to the first text; Update's
    /// empty check keeps infoTexts[0] valid.
    /// </summary>
    TextMeshPro GetText(Pump pump)
    {
        float d = 10;
        TextMeshPro target = infoTexts[0];
        for (int i = 0; i < infoTexts.Length; i++)
        {
            var info = infoTexts[i];
            float d2 = Vector3.Distance(info.transform.position, pump.pointReference.position);
            if (d2 < d)
            {
                d = d2;
                target = info;
            }
        }
        return target;

    }
    void Update()
    {
        if(infoTexts.Length == 0)
        {
            return;
        }
        // Quality above 1 gives 30 units, below 1 gives 20, and exactly 1 gives 25; beyond that
        // distance the texts and audio keep their last state.
        float d = 25;
        if (QualitySettings.GetQualityLevel() > 1)
        {
            d = 30;
        }
        else if (QualitySettings.GetQualityLevel() < 1)
        {
            d = 20;
        }
        if(Vector3.Distance(Camera.main.transform.position, transform.position) > d)
        {
            return;
        }
        bool sounded;
        for (int i = 0; i < infoTexts.Length; i++)
        {
            // Cleared every frame, so slots without a car stay blank.
            infoTexts[i].text = "";
        }

        sounded = false;
        for (int i = 0; i < pumps.Count; i++)
        {
            
            if (pumps[i] != null)
            {
                var infoText = GetText(pumps[i]);
                if (pumps[i].currentCar)
                {
                    if (pumps[i].currentCar.stationCarStatus == StationCarStatus.Idle)
                    {
                        if (pumps[i].currentCar.requiredFuel > 0)
                        {
                            if (pumps[i].currentCar.filling)
                                sounded = true;
                            // Example: a percentage of 42.35 and a payout of 12.5 show as "%42.4"
                            // and "12.50$".
                            infoText.text = "%" + pumps[i].currentCar.GetPercentage().ToString("F1") + "\n" + pumps[i].currentCar.payout.ToString("F2") + "$";
                        }
                        else
                        {
                            infoText.text = "%100\n" + pumps[i].currentCar.payout.ToString("F2") + "$";
                        }

                    }
                    else
                    {
                        // A car that is not idle shows "-".
                        infoText.text = "-";
                    }
                }
            }
        }
        if (audioSource)
        {
            if (sounded)
            {
                if (!audioSource.isPlaying)
                {
                    audioSource.Play();
                }
            }
            else
            {
                if (audioSource.isPlaying)
                {
                    audioSource.Stop();
                }
            }
        }

    }

    /// <summary>
    /// Frees the claimed slots for other units; the local list is kept.
    /// </summary>
    private void OnDisable()
    {
        foreach (var pump in pumps)
        {
            pump.gasPump = null;
        }
    }

    private void OnDestroy()
    {
        // Clears the prompt now, since a pending Invoke does not run once the object is destroyed.
        if (IsInvoking("Hide"))
        {
            Hide();
        }
    }
    
    bool Can()
    {
        // Repair is allowed after the tutorial or during its RepairPump step.
        return TutorialManager.instance.IsCompleted() || TutorialManager.instance.IsActive(TutorialType.RepairPump);
    }
    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        bool holdingNozzle = PumpHand.current && PumpHand.current.baseNozzleParent && PumpHand.current.baseNozzleParent.GetComponentInParent<GasPump>() == this;
        // && binds tighter than ||, so this is usable when it is locked outside the ClearStation
        // step, or when the player holds this unit's nozzle.
        return enabled && (!isUnlocked && !TutorialManager.instance.IsActive(TutorialType.ClearStation) || holdingNozzle);
        
    }

    public void Interact()
    {
        // Returning the nozzle takes priority over repairing.
        if (PumpHand.current && PumpHand.current.baseNozzleParent && PumpHand.current.baseNozzleParent.GetComponentInParent<GasPump>() == this)
        {
            PumpHand.current.OnDeactived(true);
            SoundManager.instance.PlaySound(SoundManager.SoundType.Drop, 1);
            return;
        }
        if (!Can())return;
        if (Hammer.Active())
        {
            // Money is only checked here; it is deducted after the hold completes.
            if (MoneyUI.instance.targetCount >= unlockPrice)
            {
                StartCoroutine(Hold());
            }
            else
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"));
            }
        }
    }

    float t;
    // Set once a hold has paid for the unlock, so a second hold in the half second before it
    // applies pays nothing.
    bool unlockPaid;
    IEnumerator Hold()
    {
        t = 0;
        while (t < 1 && Input.GetKey(InteractKey()))
        {
            // The rate is (Working Speed level + 1) per second: level 0 takes 1 s, level 1 takes
            // 0.5 s.
            t += Time.deltaTime * 1 * (UpgradeManager.instance.GetUpgradeLevel("Working Speed") + 1);
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }

        UIManager.instance.interactionSlider.value = 0;
        if (t >= 1 && !unlockPaid)
        {
            unlockPaid = true;
            MoneyUI.instance.targetCount -= unlockPrice;
            if (VFXManager.instance)
            {
                VFXManager.instance.OnPoof(transform.position + Vector3.up);
            }
            Hide();
            StartCoroutine(Upgrading());
        }
    }

    /// <summary>
    /// Tilts the camera down and swings the hammer, then after 0.5 s unlocks the unit and completes
    /// RepairPump. It recentres the camera for 0.5 s and wears the held item by 2 durability.
    /// </summary>
    IEnumerator Upgrading()
    {
        Demo_FirstPersonCamera.instance.returnRotation = Demo_FirstPersonCamera.instance.m_CameraTargetRot;
        Demo_FirstPersonCamera.lookDown = true;
        Hammer.instance.animator.SetTrigger("Attack");
        SoundManager.instance.PlaySound(SoundManager.SoundType.Repair, 1);
        yield return new WaitForSeconds(0.5f);
        OnUnlocked();
        TutorialManager.instance.Complete(TutorialType.RepairPump);
        Demo_FirstPersonCamera.lookDown=false;
        Demo_FirstPersonCamera.lookCenter = true;
        yield return new WaitForSeconds(0.5f);
        Demo_FirstPersonCamera.lookCenter = false;
        if (PlayerEquipment.instance.GetCurrent())
        {
            PlayerEquipment.instance.GetCurrent().OnUse(2f);
        }
    }

    public void Show()
    {
        // These branches mirror Interact: nozzle return first, then the tutorial gate, then the
        // hammer check.
        if(PumpHand.current && PumpHand.current.baseNozzleParent && PumpHand.current.baseNozzleParent.GetComponentInParent<GasPump>() == this)
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Put"), InteractKey().ToString());
            if (IsInvoking("Hide"))
            {
                CancelInvoke("Hide");
            }
            Invoke("Hide", 0.1f);
            return;
        }
        else if (!Can())
        {
            if (Hammer.Active())
            {
                UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need to complete tutorial first");
                if (IsInvoking("Hide"))
                {
                    CancelInvoke("Hide");
                }
                Invoke("Hide", 0.1f);
            }
            return;
        }
        
        if (Hammer.Active())
        {
            // The unlock price is shown on a second line.
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Repair"), InteractKey().ToString()) + string.Format("\n{0}$", unlockPrice);
        }
        else
        {
            UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need Hammer");
        }
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";

    }

}
