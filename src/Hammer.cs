/*
 * Lets the player aim at a placed, breakable building part and click to turn it back into a
 * cardboard box. Update runs only while nothing is picked up and the cursor is hidden. It casts a
 * 3-unit ray from the screen centre, shows a convert prompt, and on a left click converts the
 * part. A Toilet or Sink with a customer, or a CashRegister with any customer, is not converted; a
 * notification is sent instead. ConvertToBox is static and callable on its own. It spawns the box,
 * copies the part's data onto it and destroys the part.
 */
using EasyBuildSystem.Features.Runtime.Bases;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using Group3d.Notifications;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class Hammer : MonoBehaviour
{
    /// <summary>
    /// Set by whichever instance wakes last. Active returns false while none exists or it is
    /// inactive in the hierarchy.
    /// </summary>
    public static Hammer instance;

    public Animator animator;

    public LayerMask layerToHit;

    public static bool Active()
    {
        if (instance)
        {
            return instance.gameObject.activeInHierarchy;
        }
        return false;
    }

    private void Awake()
    {
        instance = this;
        animator = GetComponentInParent<Animator>();
    }

    private void Update()
    {
        // The ray starts at the screen centre and reaches 3 units on layerToHit only. Holding a
        // Pickable or showing the cursor skips all targeting.
        if (!(Pickable.current == null) || Cursor.visible || !Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 10f)), out var hitInfo, 3f, layerToHit))
        {
            return;
        }
        BuildingPart buildingPart = hitInfo.collider.GetComponentInParent<BuildingPart>();
        // A null result means the hit collider does not belong to a building part. Unplaced or
        // unbreakable parts are ignored as well.
        if (!buildingPart || buildingPart.GetGeneralSettings.CantBreakable || buildingPart.State != BuildingPart.StateType.PLACED)
        {
            return;
        }
        // The prompt is rewritten every frame the player aims at a valid part. The Hide call
        // scheduled 0.1 seconds later clears it once aiming stops.
        UIManager.instance.thirdInteractionText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Convert"), "Mouse 0");
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide", 0.1f);
        if (!Mouse.current.leftButton.wasPressedThisFrame)
        {
            return;
        }
        // The occupied checks are tried in order. A match only sends the notification, so nothing
        // is converted and no tool wear applies.
        if (hitInfo.collider.GetComponentInParent<Toilet>() && hitInfo.collider.GetComponentInParent<Toilet>().customer)
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Cannot be demolished while the customer is assigned"), NotificationType.Normal);
        }
        else if (hitInfo.collider.GetComponentInParent<Sink>() && hitInfo.collider.GetComponentInParent<Sink>().customer)
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Cannot be demolished while the customer is assigned"), NotificationType.Normal);
        }
        else if (hitInfo.collider.GetComponentInParent<CashRegister>() && hitInfo.collider.GetComponentInParent<CashRegister>().IsAnyCustomer())
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Cannot be demolished while the customer is assigned"), NotificationType.Normal);
        }
        else
        {
            if (animator)
            {
                animator.SetTrigger("Attack");
            }
            // The navmesh is rebuilt after the part is destroyed, so agents stop treating it as an
            // obstacle. Equipment wear is 3 per conversion.
            VFXManager.instance.OnHit(hitInfo.point, hitInfo.normal);
            ConvertToBox(buildingPart);
            if (PlayerEquipment.instance.GetCurrent())
            {
                PlayerEquipment.instance.GetCurrent().OnUse(3f);
            }
            GameManager.instance.UpdateNavmesh();
            UIManager.instance.interactText.text = "";
            UIManager.instance.secondInteractText.text = "";
            UIManager.instance.thirdInteractionText.text = "";
        }
    }

    public static void ConvertToBox(BuildingPart buildingPart)
    {
        // The box spawns one unit above the part's position.
        GameObject boxObject = Object.Instantiate(GameManager.instance.cardboardBoxObject, buildingPart.transform.position + Vector3.up, Quaternion.identity);
        Order order = OrderManager.instance.GetOrder(buildingPart.GetGeneralSettings.Name);
        if (order != null)
        {
            // The Box component is added only when an order matches the part's name. The upgrade
            // and durability copies below check for Box, so they are skipped when no order
            // matched.
            boxObject.AddComponent<Box>().Initialize(order);
        }
        // Looks up the registered part by identifier rather than keeping the scene instance, which
        // is destroyed at the end of this method.
        boxObject.GetComponent<Pickable>().buildingPart = Singleton<BuildingManager>.Instance.GetBuildingPartByIdentifier(buildingPart.GetGeneralSettings.Identifier);
        boxObject.GetComponent<Pickable>().pickableName = buildingPart.GetGeneralSettings.Name;
        // Contents are dropped before the part is destroyed, so they are not removed along with
        // it.
        if (buildingPart.GetComponent<Shelf>())
        {
            buildingPart.GetComponent<Shelf>().DropAll();
        }
        if (buildingPart.GetComponent<VendingMachine>())
        {
            buildingPart.GetComponent<VendingMachine>().DropAll();
        }
        if (buildingPart.GetComponent<UpgradeablePump>() && boxObject.GetComponent<Box>())
        {
            boxObject.GetComponent<Box>().upgradeLevel = buildingPart.GetComponent<UpgradeablePump>().currentUpgrade;
        }
        if (buildingPart.GetComponent<Durability>() && boxObject.GetComponent<Box>())
        {
            boxObject.GetComponent<Box>().durability = buildingPart.GetComponent<Durability>().durability;
        }
        Object.Destroy(buildingPart.gameObject);
    }

    private void Hide()
    {
        UIManager.instance.thirdInteractionText.text = "";
    }
}
