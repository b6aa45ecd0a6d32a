/*
 * Manages a fixed set of equipment slots. Each slot pairs a held visual model with the world
 * object it stands for, and `current` holds the index of the held slot, or -1 when nothing is
 * held. OnUse hides a picked-up world object and stores it in its slot. OnDeselect hides the
 * visual and, when dropping, puts the world object back where the visual was and empties the slot.
 * Update handles the drop keys and the inventory panel, whose buttons call OnSelect and OnHover.
 * Saving writes one flag per slot; loading re-equips each flagged slot through OnUse and then puts
 * everything away.
 */
using UnityEngine;
using Group3d.Notifications;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using TMPro;

/// <summary>
/// A slot whose realWorldObject is null counts as empty: OnSelect refuses it, IsEquipped skips it
/// and its inventory button is disabled.
/// </summary>
[Serializable]
public class Equipment
{
    public GameObject visualObject;
    public GameObject realWorldObject;
    public Button selectButton;
    public string name;
}
public class PlayerEquipment : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one other scripts reach.
    /// </summary>
    public static PlayerEquipment instance;
    public Equipment[] equipments;
    /// <summary>
    /// -1 means nothing is held; any other value is an index into equipments.
    /// </summary>
    public int current = -1;
    /// <summary>
    /// Written by OnUse. Update ignores the drop keys and leaves the drop/durability UI alone until
    /// 0.25 s after this time.
    /// </summary>
    public float lastInteractTime;
    public TextMeshProUGUI nameText;
    /// <summary>
    /// Static, so it is shared by every instance. Once it reaches 7, the backpack notice is no
    /// longer sent.
    /// </summary>
    static int notificationCount = 0;
    public void OnHover(int index)
    {
        // A negative index shows the "Empty" entry. Otherwise the slot's name is looked up as a
        // key in the "Items" table, so it must match an entry there.
        if (index < 0) nameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Items", "Empty");
        else nameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Items", equipments[index].name);
    }
    public Equippable GetCurrent()
    {
        // Returns null when nothing is held or the held slot stores no world object. It can also
        // be null when that object has no Equippable.
        if (current >= 0 && equipments[current].realWorldObject)
        {
            return equipments[current].realWorldObject.GetComponent<Equippable>();
        }
        return null;
    }
    private void Awake()
    {
        // All visuals start hidden, so no slot looks held before anything sets current.
        instance = this;
        foreach (Equipment equipment in equipments)
        {
            equipment.visualObject.SetActive(false);
        }
    }
    private void Start()
    {
        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
        // -1 puts the localized "Empty" label on the name text from the start.
        OnHover(-1);
    }
    private void OnSave()
    {
        for (int i = 0; i < equipments.Length; i++)
        {
            // Keys are built from the slot index ("Equipped_0", "Equipped_1", …), so reordering
            // equipments changes which slot a saved flag belongs to.
            ES3.Save("Equipped_" + i.ToString(), equipments[i].realWorldObject ? true : false);
        }
    }
    private void OnLoad()
    {
        for (int i = 0; i < equipments.Length;i++)
        {
            // Returns false when the key is missing, so slots with no saved flag stay empty.
            if (ES3.Load("Equipped_" + i.ToString(), false))
            {
                // Takes the first Equippable whose index matches this slot. If none matches, the
                // slot stays empty.
                foreach (Equippable equippable in Equippable.equippables)
                {
                    if (equippable.index == i)
                    {
                        // OnUse puts away the previous slot before making this one current, so
                        // each loaded slot replaces the last.
                        OnUse(i, equippable.gameObject);
                        break;
                    }
                }
            }
        }
        // Loading ends with nothing in hand; every loaded item sits in its slot.
        OnDeselect(false);
    }
    public bool IsEquipped(Equippable equippable)
    {
        foreach (Equipment equipment in equipments)
        {
            // Compares against the component on each slot's stored world object, so a match in any
            // slot returns true.
            if (equipment.realWorldObject && equipment.realWorldObject.GetComponent<Equippable>() == equippable)
            {
                return true;
            }
        }
        return false;
    }
    private void Update()
    {
        // Runs only while the cursor is hidden and after the post-equip delay. Example: equipping
        // at Time.time 10.0 leaves the keys ignored until 10.25.
        if (Time.time > lastInteractTime + 0.25f && !Cursor.visible)
        {
            if (current >= 0)
            {
                if (Input.GetKeyDown(KeyCode.G) || Input.GetKeyDown(KeyCode.X))
                {
                    // Returns right after dropping. On the next frame current is -1, and the else
                    // branch clears the drop prompt and durability text.
                    OnDeselect(true);
                    return;
                }
                UIManager.instance.pressToDropCanvasGroup.alpha = 1;
                if (equipments[current].realWorldObject && equipments[current].realWorldObject.GetComponent<Equippable>())
                {
                    // Shows durability with one decimal after a percent sign; for example, 80
                    // becomes "%80.0".
                    UIManager.instance.durabilityText.text = "%" + equipments[current].realWorldObject.GetComponent<Equippable>().durability.ToString("F1");
                }
            }
            else
            {
                UIManager.instance.pressToDropCanvasGroup.alpha = 0;
                UIManager.instance.durabilityText.text = "";
            }
        }
        // If the panel is open, the toggle closes it. If an item is held, the toggle stows it
        // rather than opening the panel. Otherwise the panel opens, but only while the cursor is
        // hidden.
        if ((Input.GetKeyDown(KeyCode.I)) || (Input.GetKeyDown(KeyCode.Keypad9) || (Input.GetKeyDown(KeyCode.Q))))
        {
            if (UIManager.instance.equipmentInventoryPanelObject.activeSelf)
            {
                UIManager.instance.equipmentInventoryPanelObject.SetActive(false);
            }
            else
            {
                if (current >= 0)
                {
                    OnDeselect(false);
                }
                else if (!Cursor.visible)
                {
                    foreach (Equipment equipment in equipments)
                    {
                        if (equipment.selectButton)
                        {
                            // Uses Unity's object-to-bool conversion, so the button is
                            // interactable only when the slot stores a world object. The "Locked"
                            // child shows the opposite state.
                            equipment.selectButton.interactable = equipment.realWorldObject;
                            if (equipment.selectButton.transform.Find("Locked"))
                            {
                                equipment.selectButton.transform.Find("Locked").gameObject.SetActive(!equipment.realWorldObject);
                            }
                        }
                    }
                    UIManager.instance.equipmentInventoryPanelObject.SetActive(true);
                }
            }
        }
    }
    public void OnSelect(int index)
    {
        // A negative index, used as the empty choice, puts away the held item and closes the
        // panel.
        if (index < 0) { OnDeselect(false); UIManager.instance.equipmentInventoryPanelObject.SetActive(false); return; }
        else if (equipments[index].realWorldObject == null) { Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not have this item")); return; }
        else if (index == current) Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Already Selected"));
        // Passing null makes OnUse re-show the object the slot already stores.
        OnUse(index, null);
        UIManager.instance.equipmentInventoryPanelObject.SetActive(false);
    }
    /// <summary>
    /// worldObject is non-null only when picking an item up from the world: it is hidden and kept
    /// in the slot. A null worldObject re-equips what the slot already holds.
    /// </summary>
    public void OnUse(int index, GameObject worldObject = null)
    {
        // Starts the 0.25 s window in which Update ignores the drop keys.
        lastInteractTime = Time.time;
        // Puts away whatever was held first, so at most one visual is shown at a time.
        OnDeselect(false);
        if (worldObject)
        {
            worldObject.SetActive(false);
            equipments[index].realWorldObject = worldObject;
        }
        if (equipments[index].visualObject)
        {
            equipments[index].visualObject.SetActive(true);
        }
        // A carried Pickable is released with zero force, so a Pickable and an equipment item are
        // never in hand together.
        if (Pickable.current)
        {
            Pickable.current.OnThrow(0, false);
        }
        // Assigned after OnDeselect, because OnDeselect resets current to -1.
        current = index;
        OnHover(current);
    }
    public void OnDeselect(bool drop)
    {
        if (current >= 0)
        {
            if (drop && equipments[current].realWorldObject)
            {
                // Slot 4 plays its own drop sound; every other slot plays the generic one.
                if (current == 4) SoundManager.instance.PlaySound(SoundManager.SoundType.EquipmentDrop);
                else SoundManager.instance.PlaySound(SoundManager.SoundType.Drop);
                // The world object reappears at the held visual's position and rotation. This
                // reads visualObject without a null check.
                equipments[current].realWorldObject.transform.position = equipments[current].visualObject.transform.position;
                equipments[current].realWorldObject.transform.rotation = equipments[current].visualObject.transform.rotation;
                // Shown before the push, as an inactive body takes no force.
                equipments[current].realWorldObject.SetActive(true);
                if (equipments[current].realWorldObject.GetComponent<Rigidbody>())
                {
                    // A velocity change of 2 units/s upward, applied the same whatever the body's
                    // mass.
                    equipments[current].realWorldObject.GetComponent<Rigidbody>().AddForce(Vector3.up * 2, ForceMode.VelocityChange);
                }
                // Empties the slot. Its inventory button is disabled the next time the panel
                // opens.
                equipments[current].realWorldObject = null;
            }
            else if (equipments[current].selectButton && notificationCount < 7)
            {
                notificationCount++;
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Added To Backpack [I]"));
            }
            if (equipments[current].visualObject)
            {
                equipments[current].visualObject.SetActive(false);
            }
        }
        // Reset even when nothing was held, so calling this twice is harmless.
        current = -1;
        OnHover(current);
    }
}
