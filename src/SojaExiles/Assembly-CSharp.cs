/*
 * Provides clickable doors and windows that flip an open flag and play named clips, a first-person
 * camera look and character-controller walking with gravity, and a set of enums and serializable
 * data structs used elsewhere. Each door or window's Interact reads its open flag and starts an
 * opening or closing coroutine. The coroutine sets the flag as soon as the clip is told to play,
 * not when it finishes. Show writes a localized prompt into the shared UIManager interact text and
 * arms a Hide 0.1 seconds later, so the prompt stays only while Show keeps being called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;

namespace SojaExiles
{
    /// <summary>
    /// A door driven by an Animator; its whole state is the open flag, which the coroutines below
    /// change.
    /// </summary>
    public class opencloseDoor : MonoBehaviour, IInteractable
    {
        public Animator openandclose;

        /// <summary>
        /// Set when Play is called, so a second Interact during the animation already sees the new
        /// value and plays the reverse clip at once.
        /// </summary>
        public bool open;

        /// <summary>
        /// The prompt key is fixed to E; Show formats its name into the prompt text.
        /// </summary>
        public KeyCode InteractKey()
        {
            return KeyCode.E;
        }

        /// <summary>
        /// Start overwrites any value set in the inspector, so every door begins with the flag
        /// false.
        /// </summary>
        private void Start()
        {
            open = false;
        }

        /// <summary>
        /// Usable just reports whether this component is enabled.
        /// </summary>
        public bool Usable()
        {
            return enabled;
        }

        public void Interact()
        {
            if (!open)
            {
                Open();
            }
            else
            {
                Close();
            }
        }

        public void Open()
        {
            StartCoroutine(opening());
        }

        public void Close()
        {
            StartCoroutine(closing());
        }

        /// <summary>
        /// Each call cancels the pending Hide and arms a new one. Called every frame at 60 fps,
        /// about 0.017 s apart, the 0.1 s Hide never fires, so the text stays; once calls stop, it
        /// clears 0.1 s later.
        /// </summary>
        public void Show()
        {
            if (open)
            {
                // The localized entry from the "UI" table is used as a format string, and its
                // placeholder receives the key name, here "E".
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Close"), InteractKey().ToString());
            }
            else
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Open"), InteractKey().ToString());
            }
            // Cancelling first keeps at most one Hide queued from this component.
            if (IsInvoking("Hide"))
            {
                CancelInvoke("Hide");
            }
            Invoke("Hide", 0.1f);
        }

        /// <summary>
        /// Clears the shared interact text, whichever object last wrote it.
        /// </summary>
        private void Hide()
        {
            UIManager.instance.interactText.text = "";
        }

        /// <summary>
        /// The wait comes after the only work, so the coroutine does nothing more; it just ends 0.5
        /// s after the clip starts.
        /// </summary>
        private IEnumerator opening()
        {
            openandclose.Play("Opening");
            open = true;
            yield return new WaitForSeconds(0.5f);
        }

        private IEnumerator closing()
        {
            openandclose.Play("Closing");
            open = false;
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// The same toggle as opencloseDoor, but it plays clips by name on a legacy Animation component
    /// instead of an Animator.
    /// </summary>
    public class opencloseDoorAnimation : MonoBehaviour, IInteractable
    {
        public Animation animation;

        public bool open;

        public KeyCode InteractKey()
        {
            return KeyCode.E;
        }

        private void Start()
        {
            open = false;
        }

        public bool Usable()
        {
            return enabled;
        }

        public void Interact()
        {
            if (!open)
            {
                Open();
            }
            else
            {
                Close();
            }
        }

        public void Open()
        {
            StartCoroutine(opening());
        }

        public void Close()
        {
            StartCoroutine(closing());
        }

        public void Show()
        {
            if (open)
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Close"), InteractKey().ToString());
            }
            else
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Open"), InteractKey().ToString());
            }
            if (IsInvoking("Hide"))
            {
                CancelInvoke("Hide");
            }
            Invoke("Hide", 0.1f);
        }

        private void Hide()
        {
            UIManager.instance.interactText.text = "";
        }

        private IEnumerator opening()
        {
            // Either Play call may throw; the empty catch swallows it, and the door counts as open
            // only when both calls went through. The second call names a clip with a trailing
            // space.
            try
            {
                animation.Play("Open");
                animation.Play("Open ");
                open = true;
            }
            catch
            {
            }
            // Runs whether or not the try block completed, so a failed open still ends after 0.5 s
            // with the flag unchanged.
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// There is no try block here, so the flag is cleared only if Play returns normally.
        /// </summary>
        private IEnumerator closing()
        {
            animation.Play("Close");
            open = false;
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// First-person look: pitch goes on this transform and yaw on the player body, so turning left
    /// or right carries the whole body while looking up or down moves only the camera.
    /// </summary>
    public class MouseLook : MonoBehaviour
    {
        /// <summary>
        /// This one sensitivity scales both the horizontal and vertical mouse axes.
        /// </summary>
        public float mouseXSensitivity = 100f;

        public Transform playerBody;

        /// <summary>
        /// Accumulated pitch in degrees, kept between -90 and 90.
        /// </summary>
        private float xRotation;

        private void Start()
        {
            // Locking the cursor keeps it centred and hidden while the axes read mouse motion.
            Cursor.lockState = CursorLockMode.Locked;
        }

        private void Update()
        {
            // Example: an axis value of 0.5 with sensitivity 100 and a 0.02 s frame gives 0.5 ×
            // 100 × 0.02 = 1 degree.
            float mouseX = Input.GetAxis("Mouse X") * mouseXSensitivity * Time.deltaTime;
            float mouseY = Input.GetAxis("Mouse Y") * mouseXSensitivity * Time.deltaTime;
            // Subtracting makes upward mouse motion a negative X rotation, which in Unity tilts
            // the view up.
            xRotation -= mouseY;
            xRotation = Mathf.Clamp(xRotation, -90f, 90f);
            transform.localRotation = Quaternion.Euler(xRotation, 0f, 0f);
            playerBody.Rotate(Vector3.up * mouseX);
        }
    }

    /// <summary>
    /// Walks a CharacterController along the object's own axes and adds gravity by hand, keeping
    /// only vertical speed between frames.
    /// </summary>
    public class PlayerMovement : MonoBehaviour
    {
        public float speed = 5f;

        public float gravity = -15f;

        public CharacterController controller;

        /// <summary>
        /// Only the y component is ever changed; horizontal motion is applied straight from input
        /// each frame.
        /// </summary>
        private Vector3 velocity;

        private bool isGrounded;

        private void Update()
        {
            float horizontal = Input.GetAxis("Horizontal");
            float vertical = Input.GetAxis("Vertical");
            // The input vector is not normalized: with both axes at 1 its length is about 1.41, so
            // at speed 5 diagonal movement reaches about 7.07 units per second.
            Vector3 move = transform.right * horizontal + transform.forward * vertical;
            controller.Move(move * speed * Time.deltaTime);
            // On the ground the fall speed starts again from a small downward push, so it does not
            // build up while standing.
            isGrounded = controller.isGrounded;
            if (isGrounded && velocity.y < 0f)
            {
                velocity.y = -2f;
            }
            // With gravity -15 and a 0.02 s frame, a grounded y of -2 becomes -2.3 and the
            // controller moves down by -2.3 × 0.02 = 0.046 units that frame.
            velocity.y += gravity * Time.deltaTime;
            controller.Move(velocity * Time.deltaTime);
        }
    }

    /// <summary>
    /// Window version of the Animator door; it has no public Open or Close, so only Interact starts
    /// the clips.
    /// </summary>
    public class opencloseWindow : MonoBehaviour, IInteractable
    {
        public Animator openandclosewindow;

        public bool open;

        public KeyCode InteractKey()
        {
            return KeyCode.E;
        }

        private void Start()
        {
            open = false;
        }

        public bool Usable()
        {
            return enabled;
        }

        public void Interact()
        {
            if (!open)
            {
                StartCoroutine(opening());
            }
            else
            {
                StartCoroutine(closing());
            }
        }

        public void Show()
        {
            if (open)
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Close"), InteractKey().ToString());
            }
            else
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Open"), InteractKey().ToString());
            }
            if (IsInvoking("Hide"))
            {
                CancelInvoke("Hide");
            }
            Invoke("Hide", 0.1f);
        }

        private void Hide()
        {
            UIManager.instance.interactText.text = "";
        }

        private IEnumerator opening()
        {
            openandclosewindow.Play("Openingwindow");
            open = true;
            yield return new WaitForSeconds(0.5f);
        }

        private IEnumerator closing()
        {
            openandclosewindow.Play("Closingwindow");
            open = false;
            yield return new WaitForSeconds(0.5f);
        }
    }
}
namespace ChancePoolExamples
{
    /// <summary>
    /// Weapon kinds, with Pistol as the default value 0.
    /// </summary>
    public enum Weapon
    {
        Pistol,
        Shotgun,
        Rifle,
        RocketLauncher,
        RailGun
    }
}
namespace ClipperLib
{
    /// <summary>
    /// Selects which Boolean operation the Clipper polygon library applies to subject and clip
    /// polygons.
    /// </summary>
    public enum ClipType
    {
        ctIntersection,
        ctUnion,
        ctDifference,
        ctXor
    }

    internal enum Direction
    {
        dRightToLeft,
        dLeftToRight
    }

    public enum EndType
    {
        etClosedPolygon,
        etClosedLine,
        etOpenButt,
        etOpenSquare,
        etOpenRound
    }

    public enum JoinType
    {
        jtSquare,
        jtRound,
        jtMiter
    }

    /// <summary>
    /// Fill rules that decide which regions count as inside a polygon.
    /// </summary>
    public enum PolyFillType
    {
        pftEvenOdd,
        pftNonZero,
        pftPositive,
        pftNegative
    }

    public enum PolyType
    {
        ptSubject,
        ptClip
    }

    internal enum EdgeSide
    {
        esLeft,
        esRight
    }
}
namespace Gaia
{
    public enum AddAlphaChannel
    {
        None,
        Heightmap
    }

    public enum AutoSpawnerStatus
    {
        Initial,
        Queued,
        Spawning,
        Done
    }

    public enum BakeLighting
    {
        NeutralLighting,
        CurrentSceneLighting
    }

    /// <summary>
    /// The values are fixed at 0 to 3, while BakedMaskTypeInternal inserts WorldBiomeMask at 2. So
    /// LayerGameObject is 2 here but 3 there, and casting between the two by number does not keep
    /// the names.
    /// </summary>
    public enum BakedMaskType
    {
        RadiusTree = 0,
        RadiusTag = 1,
        LayerGameObject = 2,
        LayerTree = 3
    }

    public enum BakedMaskTypeInternal
    {
        RadiusTree,
        RadiusTag,
        WorldBiomeMask,
        LayerGameObject,
        LayerTree
    }

    public enum BaseTerrainInputType
    {
        Generator,
        Image,
        ExistingTerrain
    }

    public enum BorderMaskStyle
    {
        ImageMask,
        DistanceMask,
        None
    }

    public enum BuildLogCategory
    {
        Impostors,
        ServerScene,
        CreatedAddressableConfig,
        AddressableBundles,
        ProjectBuild,
        ColliderBaking,
        UpdatedAddressableConfig
    }

    /// <summary>
    /// Member values follow declaration order, so _1GB through _8GB are 1 through 8, _Off is 0 and
    /// Custom is 9.
    /// </summary>
    public enum CacheSizePreset
    {
        _Off,
        _1GB,
        _2GB,
        _3GB,
        _4GB,
        _5GB,
        _6GB,
        _7GB,
        _8GB,
        Custom
    }

    public enum CenterSceneViewLoadingOn
    {
        SceneViewCamera,
        WorldOrigin
    }

    public enum ClearSpawnFor
    {
        CurrentTerrainOnly,
        AllTerrains
    }

    [Serializable]
    public enum ClearSpawnFrom
    {
        AnySource,
        OnlyThisSpawner
    }

    public enum ClearSpawnFromBiomes
    {
        AnySource,
        OnlyThisBiome
    }
}
namespace EasyBuildSystem.Packages.Addons.AdvancedBuilding
{
    /// <summary>
    /// Implementers report only which of the two InteractableType kinds they are.
    /// </summary>
    public interface IInteractable
    {
        InteractableType InteractableType { get; }
    }

    public enum InteractableType
    {
        BUILDABLE,
        CARRIABLE
    }
}
namespace FSG.MeshAnimator
{
    public enum MeshNormalMode
    {
        Baked,
        UseOriginal,
        Recalculated
    }

    public enum RootMotionMode
    {
        None,
        Baked,
        AppliedToTransform
    }
}
[Serializable]
public struct ChatterBadge
{
    public string id;

    public string version;
}
[Serializable]
public struct ChatterEmote
{
    public string id;

    /// <summary>
    /// Character ranges for one emote, as start and end index pairs.
    /// </summary>
    public Index[] indexes;

    [Serializable]
    public struct Index
    {
        public int startIndex;

        public int endIndex;
    }
}
[Serializable]
public enum ComputerPartType
{
    Chair,
    Monitor,
    Case,
    Keyboard,
    Mouse,
    Table
}
[Serializable]
public struct DialogueChoice
{
    public string text;

    /// <summary>
    /// The UnityEvent invoked when this choice is picked; it can be wired up in the inspector.
    /// </summary>
    public UnityEvent onSelectedEvent;
}
[Serializable]
public struct DialogueEntry
{
    public string text;

    public DialogueChoice[] choices;
}
[Serializable]
public enum FuelType
{
    Gasoline,
    Diesel,
    LPG,
    Electric
}
[Serializable]
public struct GlobalEvent
{
    /// <summary>
    /// The event types and votes sit in two separate lists; nothing here ties their lengths or
    /// order together.
    /// </summary>
    public List<EventManager.EventType> globalEventTypes;

    public List<int> votes;
}
public enum MaskMapExportMultiTerrainOption
{
    SeparateTextures,
    OneCombinedTexture
}
[Serializable]
public enum NewStatus
{
    BrandNew,
    Newish,
    SecondHand
}
/// <summary>
/// None is the first member, so a default or unset field of this type reads as None.
/// </summary>
[Serializable]
public enum PickableType
{
    None,
    Grocery,
    Trash,
    Pill,
    Placeable,
    Buildable,
    Gift,
    Sellable,
    ToiletPaper,
    Soap,
    PaperTowel,
    Decoration
}
/// <summary>
/// Entering is value 0, so a new or default-initialized field starts as Entering.
/// </summary>
[Serializable]
public enum StationCarStatus
{
    Entering,
    ToPump,
    Idle,
    Exiting,
    ToClearing,
    Clearing,
    ToRepairing,
    Repairing,
    ToInflate,
    Inflate
}
[Serializable]
public enum StationCustomerStatus
{
    Idle,
    Buying,
    Peeing,
    Paying,
    Returning,
    WaitingLine,
    ToBuying,
    ToPeeing,
    ToPaying,
    ToSink,
    Washing,
    WaitingFuel,
    ToWaitingLine,
    ToWaitingFuel,
    ToArcadeMachine,
    ArcadeMachine,
    ToBench,
    Bench,
    ToVendingMachine,
    VendingMachine
}
[Serializable]
public enum TutorialType
{
    ReachToStation,
    BuyStation,
    ClearStation,
    PlaceWall,
    SellCar,
    ExitBuilding,
    OpenEmails,
    EquipHammer,
    RepairMarket,
    RepairPump,
    OrderCashRegister,
    TakeOrder,
    PlaceCashRegister,
    RepairRoof,
    RepairWC,
    WaitForCustomer,
    TakePump,
    PutPumpToVehicle,
    TakePumpFromVehicle,
    CompleteCashRegister,
    WaitForVehicleToFillUp,
    WaitForBuyer,
    TalkWithBuyer,
    CompleteSellVehicle,
    CallTrashVehicle,
    InteractWithTrashVehicle,
    OrderGasPump,
    PlaceGasPump,
    OrderCloset,
    PlaceCloset,
    GoHome,
    Sleep,
    TakeGasPumpOrder,
    TakeClosetOrder,
    GoStation,
    OrderShelf,
    OrderCola,
    PlaceGroceryToShelf,
    HirePumper,
    TakeShelfOrder,
    PlaceShelf,
    WaitForColaOrder,
    OrderFuel,
    InteractWithFuelVehicle,
    UpgradeWC,
    UpgradePump
}
[Serializable]
public enum UpgradeType
{
    Player,
    Station
}
[Serializable]
public enum WorkerState
{
    Idle,
    Pumping,
    Selling,
    Clearing,
    Quitting,
    Washing,
    Repairing,
    Taking,
    Placing,
    Extinguishing,
    Warning,
    Ordering,
    Sitting
}
[Serializable]
public enum WorkerType
{
    Pump,
    Market,
    Wash,
    Repair,
    Clean,
    Manager
}
/// <summary>
/// Noise settings given as plain fields, with no ranges checked here.
/// </summary>
public struct NoiseConfiguration
{
    public float amplitude;

    public float frequency;

    public int octaveNumber;

    public int surfaceResolution;
}
/// <summary>
/// Slice counts per axis go in a Vector3Int. Because noise is a struct held by value, copying a
/// SlicingConfiguration also copies its noise settings.
/// </summary>
public struct SlicingConfiguration
{
    public Vector3Int slices;

    public float offset_variations;

    public float angle_variations;

    public NoiseConfiguration noise;
}
