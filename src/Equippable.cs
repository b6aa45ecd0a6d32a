/*
 * A pickable world item that the player takes with E and that wears out with use. Interact checks
 * three things in order: the tutorial state, whether this slot is already selected, and whether
 * the slot already holds an object in the world. Only after passing all three does it hand the
 * game object to PlayerEquipment. OnUse lowers durability, and at zero it clears the held slot and
 * hides the item. While an item is enabled it is listed in the static list. Items marked
 * manualSave save and load durability and position under keys built from the transform name.
 * Holding LeftAlt keeps the outline lit.
 */
using Group3d.Notifications;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.Localization.Settings;
using System.Collections.Generic;
using EPOOutline;

public class Equippable : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Instances add themselves in OnEnable and remove themselves in OnDisable, so an object
    /// disabled and enabled again is listed once.
    /// </summary>
    public static List<Equippable> equippables = new List<Equippable>();
    /// <summary>
    /// The literal "Hammer" is matched in Interact and TutorialActive, and the name is also the key
    /// into the "Items" localization table, so renaming it changes both.
    /// </summary>
    public string itemName = "Item";
    /// <summary>
    /// Lowered by OnUse; the item breaks at or below zero and Show prints it with one decimal, e.g.
    /// 42.36 shows as "42.4".
    /// </summary>
    public float durability = 100;
    /// <summary>
    /// Slot in PlayerEquipment.equipments; compared with PlayerEquipment.current to detect an
    /// already selected item.
    /// </summary>
    public int index;
    public bool manualSave;
    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    /// <summary>
    /// Not offered while PumpHand.current is set.
    /// </summary>
    public bool Usable()
    {
        return enabled && PumpHand.current == null;
    }

    public void Interact()
    {
        // Until the tutorial is finished, only the EquipHammer step lets items be picked.
        if (!TutorialManager.instance.IsCompleted() && !TutorialManager.instance.IsActive(TutorialType.EquipHammer))
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Complete Tutorial First"));
            return;
        }

        if (index == PlayerEquipment.instance.current)
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Already Selected"));
            return;
        }

        // A slot that already has a world object is selected instead of taking a second copy.
        if (PlayerEquipment.instance.equipments[index].realWorldObject)
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You already have it in your inventory"));
            PlayerEquipment.instance.OnSelect(index);
            return;
        }

        PlayerEquipment.instance.OnUse(index, gameObject);

        if (itemName == "Hammer")
        {
            TutorialManager.instance.Complete(TutorialType.EquipHammer);
        }

        SoundManager.instance.PlaySound(SoundManager.SoundType.Pick, 1);
    }

    public void Show()
    {
        // Show is called repeatedly while the item is looked at; each call re-arms a 0.1 s Hide,
        // so the text clears about 0.1 s after the calls stop.
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press To Pick"), InteractKey().ToString(), LocalizationSettings.StringDatabase.GetLocalizedString("Items", itemName)) + "\n" + string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Durability"), durability.ToString("F1"));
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

    /// <summary>
    /// Applies to the item in hand: on breaking it clears the slot at PlayerEquipment.current, not
    /// at index. Example: durability 1.5 and OnUse(2) gives -0.5, so the item breaks.
    /// </summary>
    public void OnUse(float amount = 1f)
    {
        durability -= amount;
        if (durability <= 0)
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Item Broken"));
            SoundManager.instance.PlaySound(SoundManager.SoundType.Break, 1);
            PlayerEquipment.instance.equipments[PlayerEquipment.instance.current].realWorldObject = null;
            PlayerEquipment.instance.OnDeselect(false);
            // Deactivating runs OnDisable, which drops the item from equippables.
            gameObject.SetActive(false);
        }
    }

    private void Awake()
    {
        if (manualSave)
        {
            // Only manualSave items hook into the save events, once and until destroyed, so a
            // hidden (held or broken) item still saves its durability; the same flag guards the
            // unsubscribe in OnDestroy.
            SaveManager.OnSave += OnSave;
            SaveManager.OnLoad += OnLoad;
        }
    }

    private void OnEnable()
    {
        // The outline starts off on each enable unless the hammer tutorial step is active.
        DisableOutline();
        equippables.Add(this);
    }

    /// <summary>
    /// Removes itself from the list while it is hidden (held or broken).
    /// </summary>
    private void OnDisable()
    {
        equippables.Remove(this);
    }

    private void OnDestroy()
    {
        if (manualSave)
        {
            SaveManager.OnSave -= OnSave;
            SaveManager.OnLoad -= OnLoad;
        }
    }

    private void OnSave()
    {
        // Two items with the same transform name share these keys.
        ES3.Save("Equippable_" + transform.name, durability);
        ES3.Save("Equippable_" + transform.name + "_Position", transform.position);
    }

    private void OnLoad()
    {
        // The current value is the default, so a missing key leaves durability unchanged.
        durability = ES3.Load("Equippable_" + transform.name, durability);
        if(durability <= 0)
        {
            gameObject.SetActive(false);
            return;
        }
        var pos = ES3.Load("Equippable_" + transform.name + "_Position", transform.position);
        // The saved position is used only within 60 units of the scene position, and is lifted one
        // unit.
        if(Vector3.Distance(transform.position,pos)<60)transform.position = pos + Vector3.up;
    }

    private void Update()
    {
        // Each frame with LeftAlt held lights the outline and pushes its shutoff 0.25 s later, so
        // it fades 0.25 s after release.
        if (Input.GetKey(KeyCode.LeftAlt))
        {
            if (GetComponent<Outlinable>())
            {
                GetComponent<Outlinable>().enabled = true;
                if (IsInvoking("DisableOutline"))
                {
                    CancelInvoke("DisableOutline");
                }
                Invoke("DisableOutline", 0.25f);
            }
        }
    }
    void DisableOutline()
    {
        // Keeps the hammer outlined while the EquipHammer step is active.
        if (GetComponent<Outlinable>() != null && !TutorialActive())
        {
            GetComponent<Outlinable>().enabled = false;
        }
    }

    bool TutorialActive()
    {
        return itemName == "Hammer" && TutorialManager.instance.IsActive(TutorialType.EquipHammer);
    }
}
