/*
 * Lets the player pick up, carry, drop, throw, drink or place an item, and lets an NPC worker
 * remove it. Each enabled instance is listed in the static pickables list, and the static current
 * field holds the one item the player carries: Interact sets it, OnThrow clears it, and OnDisable
 * and OnDestroy call OnThrow so it never points at a vanished item. While the item is carried,
 * Update picks its behaviour by pickableType. Placeables and decorations get a green preview copy,
 * buildables drive socket previews through the building system's singletons, and trash outlines
 * trash cans. A buildable subscribes OnPlaced to the building manager's placing event on pickup;
 * OnPlaced copies box data onto the placed part and then destroys the item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using TMPro;
using Group3d.Notifications;
using SUPERCharacter;
using EasyBuildSystem.Features.Runtime.Bases;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using EasyBuildSystem.Features.Runtime.Buildings.Placer;
using EasyBuildSystem.Features.Runtime.Buildings.Socket;
using EasyBuildSystem.Features.Runtime.Extensions;
using EPOOutline;

public class Pickable : MonoBehaviour, IInteractable, NPCIInteractable
{
    /// <summary>
    /// Counts the trash items within 10 units of point (strictly less), skipping list entries whose
    /// objects are already destroyed. It returns 0 when there are none. For example, trash at
    /// distances 4, 9.9 and 10 gives 2.
    /// </summary>
    public static int HasNearestTrash(Vector3 point) {
        int count = 0;
        for (int i = 0; i < pickables.Count; i++) {
            if (pickables[i] && pickables[i].pickableType == PickableType.Trash) {
                if (Vector3.Distance(pickables[i].transform.position, point) < 10f) {
                    count++;
                }
            }
        }
        return count;
    }
    /// <summary>
    /// The single item the player holds, or null. Usable and Interact both require it to be null,
    /// so at most one item is carried at a time.
    /// </summary>
    public static Pickable current;
    /// <summary>
    /// Added to in OnEnable and removed from in OnDisable, so it lists only enabled instances.
    /// </summary>
    public static List<Pickable> pickables = new List<Pickable>();
    public PickableType pickableType;
    public string pickableName = "";
    public Rigidbody rb;
    public Collider[] cols;
    /// <summary>
    /// Set in Interact. Update waits 0.25 s after it before running the carried-item logic.
    /// </summary>
    private float lastInteractionTime;
    public Vector3 throwStartPos;
    public Vector3 previewRotateAxis = Vector3.up;
    /// <summary>
    /// Built lazily by Update for placeables and decorations. It is destroyed in OnThrow and
    /// OnDestroy, so each pickup builds a new one.
    /// </summary>
    private GameObject previewObject;
    public Vector3 previewOffset;
    public Vector3 previewRotateOffset;
    public BuildingPart buildingPart;
    private Vector3 basePos;
    private float lastThrowTime;
    /// <summary>
    /// True when the last placement raycast hit something. OnThrow snaps the item to the preview
    /// pose only in that case.
    /// </summary>
    private bool previewStable;
    public Vector3 carryOffset;
    public Vector3 carryRotateOffset;
    /// <summary>
    /// Static, so it counts across all trash items. Every third trash item found far from any
    /// station costs a penalty bill of 50 and resets the count.
    /// </summary>
    private static int trashThrowedToForestAmount;
    /// <summary>
    /// Per-item cap for the sell hint: at most 3 hints from each item.
    /// </summary>
    private int canSellInfoNotificationCount;
    /// <summary>
    /// Static, so the 600 s gap between sell hints holds across all items.
    /// </summary>
    private static float lastCanSellNotificationTime;
    public bool canAddToVendingMachine;
    /// <summary>
    /// Caches the rigidbody and every child collider. Interact and OnThrow toggle collision between
    /// these colliders and the player's controller.
    /// </summary>
    private void Awake() {
        rb = GetComponent<Rigidbody>();
        cols = GetComponentsInChildren<Collider>();
        basePos = transform.position;
    }
    private void OnEnable() {
        pickables.Add(this);
    }
    private void OnDisable() {
        pickables.Remove(this);
        // A held item that is disabled (e.g. by a trash vehicle) is let go, so current is free
        // for the next pickup.
        if (current == this) {
            OnThrow(0f, false);
        }
        // Trash outlines are cleared here as well, for an item disabled while not held.
        HideTrashCans();
    }
    float lastPreviewUpdateTime = 0f;
    /// <summary>
    /// The carried branch runs only when this item is held, at least 0.25 s have passed since
    /// pickup, and the cursor is hidden. The trash branch further down runs for every trash item,
    /// held or not.
    /// </summary>
    void Update() {
        if (current == this && Time.time > lastInteractionTime + 0.25f && !Cursor.visible) {
            if (pickableType == PickableType.Grocery && GroceryManager.instance.GetGroceryData(pickableName) != null && GroceryManager.instance.GetGroceryData(pickableName).isDrink) {
                UIManager.instance.thirdInteractionText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Drink", null, FallbackBehavior.UseProjectSettings, new object[0]), new object[]
                {
                    InteractKey().ToString()
                });
            } else if (pickableType == PickableType.Placeable || pickableType == PickableType.Decoration) {
                // Built once per pickup. It copies each child mesh into a new object with the
                // "Green" material and no colliders.
                if (!previewObject) {
                    previewObject = new GameObject("Preview");

                    previewObject.transform.rotation = Quaternion.Euler(previewRotateOffset);
                    previewObject.transform.localScale = transform.localScale;
                    MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
                    foreach (MeshFilter mf in meshFilters)
                    {
                        GameObject meshObject = new GameObject("Mesh");
                        meshObject.transform.SetParent(previewObject.transform, false);
                        // A mesh whose parent is the item root, or that sits under an Animator,
                        // keeps its local pose. Any other mesh is placed at the preview origin
                        // with no rotation.
                        meshObject.transform.localPosition = (mf.transform.parent == transform || mf.transform.GetComponentInParent<Animator>()) ? mf.transform.localPosition : Vector3.zero;
                        meshObject.transform.localEulerAngles = (mf.transform.parent == transform || mf.transform.GetComponentInParent<Animator>()) ? mf.transform.localEulerAngles : Vector3.zero;
                        meshObject.AddComponent<MeshFilter>().mesh = mf.mesh;
                        meshObject.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Green");
                    }
                    SkinnedMeshRenderer[] smrs = GetComponentsInChildren<SkinnedMeshRenderer>();
                    foreach (SkinnedMeshRenderer smr in smrs)
                    {
                        GameObject meshObject = new GameObject("Mesh");
                        meshObject.transform.SetParent(previewObject.transform, false);
                        meshObject.transform.localPosition = (smr.transform.parent == transform || smr.transform.GetComponentInParent<Animator>()) ? smr.transform.localPosition : Vector3.zero;
                        meshObject.transform.localEulerAngles = (smr.transform.parent == transform || smr.transform.GetComponentInParent<Animator>()) ? smr.transform.localEulerAngles : Vector3.zero;
                        // sharedMesh is the skinned mesh in its unposed form, so the preview does
                        // not follow any animation pose.
                        meshObject.AddComponent<MeshFilter>().mesh = smr.sharedMesh;
                        meshObject.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Green");
                    }
                }
                RaycastHit raycastHit;
                // Casts from the screen centre up to 6 units, against terrain and the small and
                // medium object layers, ignoring triggers.
                if (Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 10f)), out raycastHit, 6f, LayerMask.GetMask(new string[] { "Terrain", "PW_Object_Small", "PW_Object_Medium" }), QueryTriggerInteraction.Ignore)) {
                    previewObject.transform.position = raycastHit.point + previewOffset;
                    // Rotates by 45° per unit of scroll axis. For example, an axis value of 0.1
                    // turns the preview 4.5° about previewRotateAxis.
                    if (Input.GetAxis("Mouse ScrollWheel") != 0) {
                        previewObject.transform.Rotate(previewRotateAxis * 45f * Input.GetAxis("Mouse ScrollWheel"));
                    }
                    previewStable = true;
                } else {
                    previewStable = false;
                }
            } else if (pickableType == PickableType.Buildable) {
                // Socket previews are handled only while the placer shows a preview of the part.
                // Otherwise the else branch clears them all.
                if (Singleton<BuildingPlacer>.Instance.GetCurrentPreview) {
                    // Throttles the socket scan to one pass every 0.2 s.
                    if (Time.time > lastPreviewUpdateTime + 0.2f) {
                        lastPreviewUpdateTime = Time.time;
                        if (!Input.GetKey(KeyCode.Mouse0)) {
                            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Place", null, FallbackBehavior.UseProjectSettings, new object[0]), "Mouse 0");
                        }
                        for (int k = 0; k < Singleton<BuildingManager>.Instance.RegisteredBuildingSockets.Count; k++) {
                            BuildingSocket buildingSocket = Singleton<BuildingManager>.Instance.RegisteredBuildingSockets[k];
                            // A null offset means this socket has no snapping point for the
                            // current preview, so any preview it shows is cleared.
                            BuildingSocket.SnappingPointSettings offset = buildingSocket.GetOffset(Singleton<BuildingPlacer>.Instance.GetCurrentPreview);
                            if (offset != null) {
                                bool behindWall = false;
                                // Probes a sphere at the snap point, shifted by CheckPhysicsOffset
                                // along the socket's right, up and forward. Any collider not named
                                // Ground that belongs to no building part, or to a placed one,
                                // blocks the socket. Unplaced preview parts do not block.
                                if (buildingPart.GetGeneralSettings.CheckPhysics) {
                                    // check behind wall
                                    Collider[] colliders = Physics.OverlapSphere(buildingSocket.transform.TransformPoint(offset.Position) + buildingSocket.transform.right * buildingPart.GetGeneralSettings.CheckPhysicsOffset.x + buildingSocket.transform.forward * buildingPart.GetGeneralSettings.CheckPhysicsOffset.z + Vector3.up * buildingPart.GetGeneralSettings.CheckPhysicsOffset.y, buildingPart.GetGeneralSettings.CheckPhysicsRange, LayerMask.GetMask(new string[] { "Terrain", "Default" }), QueryTriggerInteraction.Ignore);
                                    foreach (Collider collider in colliders) {
                                        if (collider.name != "Ground" && (!collider.GetComponentInParent<BuildingPart>() || collider.GetComponentInParent<BuildingPart>().State == BuildingPart.StateType.PLACED))
                                        {
                                            behindWall = true;
                                        }
                                    }
                                }
                                // The socket is also blocked when a placed part lies within
                                // SocketCheckRange of the snap point, measured from its model
                                // bounds centre when CheckBounds is set. That part must have the
                                // same identifier, or the same type when that part has CheckType
                                // set.
                                foreach (BuildingPart bp in Singleton<BuildingManager>.Instance.RegisteredBuildingParts)
                                {
                                    if (bp.GetGeneralSettings.Identifier == buildingPart.GetGeneralSettings.Identifier || (bp.GetGeneralSettings.CheckType && bp.GetGeneralSettings.Type == buildingPart.GetGeneralSettings.Type))
                                    {
                                        if (bp.State == BuildingPart.StateType.PLACED) {
                                            var d = bp.GetGeneralSettings.CheckBounds ? bp.GetModelSettings.ModelBounds.center : bp.transform.position;
                                            if (Vector3.Distance(d, buildingSocket.transform.TransformPoint(offset.Position)) < buildingPart.GetGeneralSettings.SocketCheckRange)
                                            {
                                                behindWall = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // A free socket shows its preview, or re-enables the collider of
                                // the preview it already has. A blocked socket drops its preview.
                                if (!buildingSocket.SocketBusy && !behindWall) {
                                    if (!buildingSocket.Preview) {
                                        buildingSocket.ShowPreview(offset, false);
                                    } else {
                                        buildingSocket.Collider.enabled = true;
                                    }
                                } else if (buildingSocket.Preview) {
                                    buildingSocket.ClearPreview();
                                }
                            } else if (buildingSocket.Preview) {
                                buildingSocket.ClearPreview();
                            }
                        }
                    }
                } else {
                    for (int j = 0; j < Singleton<BuildingManager>.Instance.RegisteredBuildingSockets.Count; j++) {
                        BuildingSocket buildingSocket = Singleton<BuildingManager>.Instance.RegisteredBuildingSockets[j];
                        if (buildingSocket.Preview) {
                            buildingSocket.ClearPreview();
                        }
                    }
                }
            } else if (pickableType == PickableType.Sellable) {
                UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Place warehouse to sell", null, FallbackBehavior.UseProjectSettings, new object[0]);
            } else if (pickableType == PickableType.Trash) {
                ShowTrashCans();
            }
            // Near a station, a box shows its item name with its amount, except for buildables,
            // and its durability to one decimal. For example: "(x12)" then a new line with
            // "(%87.5)".
            if (GetComponent<Box>() && UIManager.instance.nearestStation) {
                string bonus = "";
                if (pickableType != PickableType.Buildable) {
                    bonus = string.Format("(x{0})", GetComponent<Box>().amount);
                }
                if (GetComponent<Box>().durability > 0f) {
                    bonus += "\n(%" + GetComponent<Box>().durability.ToString("F1") + ")";
                }
                UIManager.instance.secondInteractText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Items", pickableName, null, FallbackBehavior.UseProjectSettings, new object[0]) + bonus;
            }
        }
        if (pickableType == PickableType.Trash) {
            // Holding LeftAlt turns the outline on and restarts a 0.25 s timer every frame. The
            // outline therefore goes off 0.25 s after the key is released.
            if (Input.GetKey(KeyCode.LeftAlt) && GetComponent<Outlinable>()) {
                if (!GetComponent<Outlinable>().enabled) {
                    GetComponent<Outlinable>().enabled = true;
                }
                if (IsInvoking("DisableOutline")) {
                    CancelInvoke("DisableOutline");
                }
                Invoke("DisableOutline", 0.25f);
            }
            // Checked every 30th frame. Trash with no station within 60 units is destroyed and
            // counts toward the penalty described at trashThrowedToForestAmount.
            if (Time.frameCount % 30 == 0) {
                if (!StationManager.GetNearest(transform.position, 60f)) {
                    trashThrowedToForestAmount++;
                    if (trashThrowedToForestAmount >= 3) {
                        trashThrowedToForestAmount = 0;
                        BillsManager.instance.OnBill(BillsManager.BillType.Penalty, 50f);
                    }
                    Destroy(gameObject);
                    return;
                }
                // During the ClearStation tutorial, trash with no trash can nearby stays outlined.
                // Otherwise this check switches the outline off.
                if (TutorialManager.instance.IsActive(TutorialType.ClearStation) && !TrashCan.HasNearest(rb.position)) {
                    if (GetComponent<Outlinable>()) {
                        GetComponent<Outlinable>().enabled = true;
                    }
                } else if (GetComponent<Outlinable>()) {
                    GetComponent<Outlinable>().enabled = false;
                }
            }
        }
    }
    private bool TutorialActive() {
        return TutorialManager.instance.IsActive(TutorialType.ClearStation);
    }
    /// <summary>
    /// Called by the LeftAlt timer. It keeps the outline on while the ClearStation tutorial is
    /// active.
    /// </summary>
    private void DisableOutline() {
        if (GetComponent<Outlinable>() && !TutorialActive()) {
            GetComponent<Outlinable>().enabled = false;
        }
    }
    public KeyCode InteractKey() {
        return KeyCode.E;
    }
    /// <summary>
    /// Pickup needs: the component enabled, empty hands, and for sellables an Antique owned by the
    /// player. The equipment index must also be below 0, and the rigidbody must be dynamic with
    /// gravity on. Gravity is off while an item is carried, so a held item is never usable again.
    /// </summary>
    public bool Usable() {
        return enabled && current == null && (pickableType != PickableType.Sellable || GetComponent<Antique>().ownedByPlayer) && PlayerEquipment.instance.current < 0 && rb.useGravity && !rb.isKinematic;
    }
    public void Interact() {
        if (current != null) {
            return;
        }
        // Marks this item as held before any other step. The guard above rejects a second pickup.
        current = this;
        UIManager.instance.pressToThrowCanvasGroup.alpha = 1f;
        // Gravity stays off until OnThrow turns it back on.
        rb.useGravity = false;
        // Stops the item's colliders from hitting the player's controller while carried. OnThrow
        // restores collision for the same cached colliders.
        for (int i = 0; i < cols.Length; i++) {
            Physics.IgnoreCollision(SUPERCharacterAIO.instance.GetComponent<CharacterController>(), cols[i], true);
        }
        lastInteractionTime = Time.time;
        // A buildable puts the placer into PLACE mode with this part and subscribes OnPlaced.
        // OnThrow removes the listener and resets the mode to NONE.
        if (pickableType == PickableType.Buildable) {
            Singleton<BuildingPlacer>.Instance.SelectBuildingPart(buildingPart);
            Singleton<BuildingPlacer>.Instance.ChangeBuildMode(BuildingPlacer.BuildMode.PLACE, true);
            Singleton<BuildingManager>.Instance.OnPlacingBuildingPartEvent.AddListener(OnPlaced);
            // Picking up these parts completes the matching "take order" tutorial step, matched by
            // part name.
            if (buildingPart.GetGeneralSettings.Name == "Cash Register") {
                TutorialManager.instance.Complete(TutorialType.TakeOrder);
            } else if (buildingPart.GetGeneralSettings.Name == "Gas Pump") {
                TutorialManager.instance.Complete(TutorialType.TakeGasPumpOrder);
            } else if (buildingPart.GetGeneralSettings.Name == "Closet") {
                TutorialManager.instance.Complete(TutorialType.TakeClosetOrder);
            } else if (buildingPart.GetGeneralSettings.Name == "Shelf") {
                TutorialManager.instance.Complete(TutorialType.TakeShelfOrder);
            }
            // These parts switch the camera Outliner to the Default strategy, and all others use
            // PerObject. OnPlaced and OnThrow set PerObject again.
            if (buildingPart.GetGeneralSettings.Name == "Ceiling Lamp" || (buildingPart.GetGeneralSettings.Name == "Shelf" && GameManager.instance.marketUpgradeable.currentUpgrade > 2) || buildingPart.GetGeneralSettings.Name.Contains("Plant Floor") || buildingPart.GetGeneralSettings.Name.Contains("Frame") || buildingPart.GetGeneralSettings.Name == "Trash Bin" || buildingPart.GetGeneralSettings.Name == "Street Lamp" || buildingPart.GetGeneralSettings.Name == "Spot Light" || buildingPart.GetGeneralSettings.Name == "Sprinkler") {
                if (Camera.main.GetComponent<Outliner>()) {
                    Camera.main.GetComponent<Outliner>().RenderingStrategy = OutlineRenderingStrategy.Default;
                }
            } else {
                if (Camera.main.GetComponent<Outliner>()) {
                    Camera.main.GetComponent<Outliner>().RenderingStrategy = OutlineRenderingStrategy.PerObject;
                }
            }
        }
        SoundManager.instance.PlaySound(SoundManager.SoundType.Pick, 1f);
        // Equipment in hand is put away when an item is picked up.
        if (PlayerEquipment.instance.current >= 0) {
            PlayerEquipment.instance.OnDeselect(false);
        }
        if (GetComponent<Box>() || pickableType == PickableType.Sellable || pickableType == PickableType.Placeable || pickableType == PickableType.Decoration) {
            // The sell hint appears only after day 5, at most 3 times per item, and with at least
            // 600 s between hints from any item.
            if (EnviroSkyMgr.instance.GetCurrentDay() > 5 && canSellInfoNotificationCount < 3 && Time.time > lastCanSellNotificationTime + 600f) {
                canSellInfoNotificationCount++;
                lastCanSellNotificationTime = Time.time;
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Place warehouse to sell", null, FallbackBehavior.UseProjectSettings, new object[0]), NotificationType.Info, null);
            }
        }
    }
    /// <summary>
    /// Runs when the building manager reports a placement while this buildable is held. Any
    /// exception is logged only in debug builds, and Destroy still runs, so the item is used up
    /// even if a step fails.
    /// </summary>
    private void OnPlaced(BuildingPart bp) { 
        try {
            UIManager.instance.interactText.text = "";
            for (int i = 0; i < Singleton<BuildingManager>.Instance.RegisteredBuildingSockets.Count; i++) {
                BuildingSocket buildingSocket = Singleton<BuildingManager>.Instance.RegisteredBuildingSockets[i];
                if (buildingSocket.Preview) {
                    buildingSocket.ClearPreview();
                }
            }
            if (bp.GetGeneralSettings.Name == "Cash Register") {
                TutorialManager.instance.Complete(TutorialType.PlaceCashRegister);
            } else if (bp.GetGeneralSettings.Name == "Gas Pump") {
                TutorialManager.instance.Complete(TutorialType.PlaceGasPump);
            } else if (bp.GetGeneralSettings.Name == "Closet") {
                TutorialManager.instance.Complete(TutorialType.PlaceCloset);
            } else if (bp.GetGeneralSettings.Name == "Shelf") {
                TutorialManager.instance.Complete(TutorialType.PlaceShelf);
            }
            // Placement ends build mode. OnThrow, reached through OnDestroy, sets NONE again and
            // removes this listener.
            Singleton<BuildingPlacer>.Instance.ChangeBuildMode(BuildingPlacer.BuildMode.NONE, true);
            // If the part lands within 1.5 units of the player and terrain overlaps a 0.4 sphere
            // one unit above the player's position, the player is lifted 2 units. The
            // CharacterController is disabled around the move so the transform change takes
            // effect.
            if (Vector3.Distance(bp.transform.position, SUPERCharacterAIO.instance.transform.position) <= 1.5f && Physics.CheckSphere(SUPERCharacterAIO.instance.transform.position + Vector3.up, 0.4f, LayerMask.GetMask(new string[] { "Terrain" })))
            {
                SUPERCharacterAIO.instance.GetComponent<CharacterController>().enabled = false;
                SUPERCharacterAIO.instance.transform.position += Vector3.up * 2f;
                SUPERCharacterAIO.instance.GetComponent<CharacterController>().enabled = true;
            }
            SoundManager.instance.PlaySound(SoundManager.SoundType.Place, 1f);
            // The navmesh is rebuilt so agents can path around the new part.
            GameManager.instance.UpdateNavmesh();
            if (Camera.main.GetComponent<Outliner>()) {
                Camera.main.GetComponent<Outliner>().RenderingStrategy = OutlineRenderingStrategy.PerObject;
            }
            
            // A pump takes the box's upgrade level and applies it. A part with durability takes
            // the box's durability when it is above 0.
            if (bp.GetComponent<UpgradeablePump>() && GetComponent<Box>()) {
                bp.GetComponent<UpgradeablePump>().currentUpgrade = GetComponent<Box>().upgradeLevel;
                bp.GetComponent<UpgradeablePump>().OnUpgraded(true);
            }
            if (bp.GetComponent<Durability>() && GetComponent<Box>() && GetComponent<Box>().durability > 0f) {
                bp.GetComponent<Durability>().durability = GetComponent<Box>().durability;
            }
        } catch (System.Exception ex) {
            if (Debug.isDebugBuild) { Debug.LogError(ex.StackTrace + " " + ex.Message); }
        }
        // Destroying the held item runs OnDestroy, which clears the prompts and calls OnThrow to
        // release current and the placing listener.
        Destroy(gameObject);
    }
    /// <summary>
    /// Releases the hold if the item is destroyed while carried, and removes the preview copy,
    /// which is a separate object.
    /// </summary>
    private void OnDestroy() {
        if (current == this) {
            UIManager.instance.interactText.text = "";
            UIManager.instance.secondInteractText.text = "";
            OnThrow(0f, false);
        }
        if (previewObject) {
            Destroy(previewObject);
        }
    }
    /// <summary>
    /// Shows the pickup prompt with the amount and durability suffix, as in Update. The text clears
    /// 0.1 s after the last call, so it stays only while Show keeps being called.
    /// </summary>
    public void Show() {
        string text = "";
        if (GetComponent<Box>() && pickableType != PickableType.Buildable) {
            text = string.Format("(x{0})", GetComponent<Box>().amount);
        }
        if (GetComponent<Box>() && GetComponent<Box>().durability > 0f) {
            text += "\n(%" + GetComponent<Box>().durability.ToString("F1") + ")";
        }
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press To Pick", null, FallbackBehavior.UseProjectSettings, new object[0]), InteractKey().ToString(), LocalizationSettings.StringDatabase.GetLocalizedString("Items", pickableName, null, FallbackBehavior.UseProjectSettings, new object[0])) + text;
        UIManager.instance.secondInteractText.text = "";
        if (IsInvoking ("Hide")) {
            CancelInvoke("Hide");
        }
        Invoke("Hide", 0.1f);
    }
    private void Hide() {
        UIManager.instance.interactText.text = "";
    }

    /// <summary>
    /// Outlines every trash can farther than 15 units from this item. Closer cans are un-outlined,
    /// except during the CallTrashVehicle tutorial.
    /// </summary>
    private void ShowTrashCans() {
        for (int i = 0; i < TrashCan.trashCans.Count; i++) {
            if (Vector3.Distance(rb.position, TrashCan.trashCans[i].transform.position) > 15f) {
                TrashCan.trashCans[i].bodyOutline.enabled = true;
            } else if (!TutorialManager.instance.IsActive(TutorialType.CallTrashVehicle)) {
                TrashCan.trashCans[i].bodyOutline.enabled = false;
            }
        }
    }
    
    /// <summary>
    /// Leaves all outlines alone during the CallTrashVehicle tutorial. Otherwise it clears every
    /// can's outline.
    /// </summary>
    private void HideTrashCans() {
        if (TutorialManager.instance.IsActive(TutorialType.CallTrashVehicle)) { return;}
        for (int i = 0; i < TrashCan.trashCans.Count; i++) {
            TrashCan.trashCans[i].bodyOutline.enabled = false;
        }
    }

    /// <summary>
    /// Acts only on groceries marked as drinks; other items ignore it. Energy Drink and Cold Coffee
    /// stop eye blinking, and Beer adds 20 to the drunk amount. Any drink plays a sound and is
    /// destroyed.
    /// </summary>
    public void OnUse() {
        if (pickableType == PickableType.Grocery && GroceryManager.instance.GetGroceryData(pickableName) != null && GroceryManager.instance.GetGroceryData(pickableName).isDrink) {
            if (this.pickableName == "Energy Drink" || this.pickableName == "Cold Coffee") {
                UIManager.instance.canEyeBlink = false;
            } else if (this.pickableName == "Beer") {
                Coffee.drunkAmount += 20f;
                AchievementManager.instance.SetAchievement("Get Drunk");
            }
            SoundManager.instance.PlaySound(SoundManager.SoundType.Drink, 1f);
            Destroy(gameObject);
        }
    }
    /// <summary>
    /// Releases the held item. A throw pushes it along the camera's forward direction, and anything
    /// else drops it. It also resets the prompts, the preview, build mode and trash can outlines.
    /// </summary>
    public void OnThrow(float force, bool throwed) {
        current = null;
        UIManager.instance.pressToThrowCanvasGroup.alpha = 0f;
        rb.useGravity = true;
        throwStartPos = rb.position;
        lastThrowTime = Time.time;
        for (int i = 0; i < cols.Length; i++) {
            Physics.IgnoreCollision(SUPERCharacterAIO.instance.GetComponent<CharacterController>(), cols[i], false);
        }
        // Throws need force above 0.2, otherwise the item just drops. The added velocity is camera
        // forward × 10 × force, so a force of 0.5 adds 5 units/s.
        if (throwed && force > 0.2f) {
            rb.AddForce(Camera.main.transform.forward * 10f * force, ForceMode.VelocityChange);
            SoundManager.instance.PlaySound(SoundManager.SoundType.Throw, 1f);
        } else {
            SoundManager.instance.PlaySound(SoundManager.SoundType.Drop, 1f);
        }
        UIManager.instance.interactText.text = "";
        UIManager.instance.secondInteractText.text = "";
        if (previewObject) {
            // The preview pose is passed by value, so the coroutine still has it after the preview
            // object is destroyed on the next line.
            if (throwed && previewStable) {
                StartCoroutine(StableTo(previewObject.transform.position, previewObject.transform.rotation));
            }
            Destroy(previewObject);
        }
        if (pickableType == PickableType.Buildable) {
            Singleton<BuildingManager>.Instance.OnPlacingBuildingPartEvent.RemoveListener(OnPlaced);
            Singleton<BuildingPlacer>.Instance.ChangeBuildMode(BuildingPlacer.BuildMode.NONE, true);
            for (int i = 0; i < Singleton<BuildingManager>.Instance.RegisteredBuildingSockets.Count; i++) {
                BuildingSocket buildingSocket = Singleton<BuildingManager>.Instance.RegisteredBuildingSockets[i];
                if (buildingSocket.Preview) {
                    buildingSocket.ClearPreview();
                }
            }
            if (Camera.main.GetComponent<Outliner>()) {
                Camera.main.GetComponent<Outliner>().RenderingStrategy = OutlineRenderingStrategy.PerObject;
            }
        }
        HideTrashCans();
    }
    /// <summary>
    /// Pins the body to the given pose for about 0.25 s of physics steps, zeroing its velocity each
    /// step. With a fixed step of 0.02 s this runs about 13 times.
    /// </summary>
    private IEnumerator StableTo(Vector3 p, Quaternion q) {
        float time = 0f;
        while (time < 0.25f) {
            time += Time.fixedDeltaTime;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.MovePosition(p);
            rb.MoveRotation(q);
            yield return new WaitForFixedUpdate();
        }
    }
    /// <summary>
    /// Touching a trash car disables the item, and OnDisable then releases it if it is held.
    /// </summary>
    private void OnCollisionEnter(Collision collision) {
        if (collision.collider.GetComponentInParent<TrashCar>()) {
            gameObject.SetActive(false);
        }
    }
    private Worker _assignedWorker;
    public Worker AssignedWorker { 
        get {
            return _assignedWorker;
        } set {
            _assignedWorker = value;
        }
    }
    /// <summary>  
    /// IInteractable Methods for NPCs
    /// </summary>
    public bool NPCCanInteract() {
        // Workers may take only items whose rigidbody is not kinematic.
        return !rb.isKinematic;
    }
    /// <summary>
    /// The worker takes the item: its assignment is cleared and the object destroyed.
    /// </summary>
    public void NPCInteract() {
        _assignedWorker = null;
        Destroy(gameObject);
    }
    /// <summary>
    /// Returns false at the first collider in a box of side m_Tolerance that is not named Ground
    /// and is not one of the part's own colliders. That collider must belong to no building part,
    /// or to a placed one. Null entries are skipped, and an empty result returns true.
    /// </summary>
    public bool CheckPlacingCondition(Vector3 position, Quaternion rotation, BuildingPart buildingPart, float m_Tolerance, LayerMask m_LayerMask)
    {
        Collider[] colliders = PhysicsExtension.GetNeighborsType<Collider>(position, Vector3.one * m_Tolerance, rotation, m_LayerMask, QueryTriggerInteraction.UseGlobal);
        for (int i = 0; i != colliders.Length; i++)
        {
            if (colliders[i] != null && colliders[i].name != "Ground")
            {
                if (!buildingPart.Colliders.Contains(colliders[i]))
                {
                    if (!colliders[i].GetComponentInParent<BuildingPart>() || (colliders[i].GetComponentInParent<BuildingPart>().State == BuildingPart.StateType.PLACED))
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }
}
