// Stand-in for the SUPER Character package's player controller (SUPERCharacterAIO), for what the
// game uses of it: the instance, the mouse lock, the third-person animator and the interaction.
// Each frame it looks along the main camera's forward ray for the nearest collider within reach
// and keeps the IInteractable found on it or its parents; every interactable on that object is
// shown, and used when its key goes down and it is usable. Walking into an ICollectable collects
// it. Moving and looking are done by the build system's first-person demo scripts on the same
// object.
using UnityEngine;

namespace SUPERCharacter
{
    public class SUPERCharacterAIO : MonoBehaviour
    {
        public static SUPERCharacterAIO instance;

        /// <summary>
        /// What the player looks at within reach, or null. Nothing is looked at while the mouse is
        /// free, as when a menu is open.
        /// </summary>
        public IInteractable currentInteractable;

        /// <summary>
        /// Locks and hides the cursor; when false the mouse is free for the UI.
        /// </summary>
        public bool lockAndHideMouse = true;

        public Animator _3rdPersonCharacterAnimator;

        // How far the player reaches, from the camera.
        const float InteractRange = 4f;

        private void Awake()
        {
            instance = this;
        }

        private void Update()
        {
            Cursor.lockState = lockAndHideMouse ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !lockAndHideMouse;

            currentInteractable = lockAndHideMouse ? FindInteractable() : null;
            if (currentInteractable == null)
            {
                return;
            }

            // An object can carry several interactables on different keys or text lines (a box
            // takes one item with F and is picked up with E); each one is shown and can be used.
            foreach (IInteractable interactable in ((Component)currentInteractable).GetComponents<IInteractable>())
            {
                interactable.Show();
                if (Input.GetKeyDown(interactable.InteractKey()) && interactable.Usable())
                {
                    interactable.Interact();
                }
            }
        }

        /// <summary>
        /// The interactable on the first collider along the view within reach. The player's own
        /// colliders and what the player carries in hand are looked through.
        /// </summary>
        IInteractable FindInteractable()
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                return null;
            }

            Vector3 origin = camera.transform.position;
            Vector3 direction = camera.transform.forward;
            float range = InteractRange;
            for (int i = 0; i < 8 && range > 0; i++)
            {
                if (!Physics.Raycast(origin, direction, out RaycastHit hit, range))
                {
                    return null;
                }
                if (!LookedThrough(hit.collider))
                {
                    return hit.collider.GetComponentInParent<IInteractable>();
                }
                // Goes on from just inside the collider that was looked through.
                float step = hit.distance + 0.01f;
                origin += direction * step;
                range -= step;
            }
            return null;
        }

        bool LookedThrough(Collider collider)
        {
            return collider.transform.IsChildOf(transform)
                || Holds(Pickable.current, collider)
                || Holds(PumpHand.current, collider)
                || Holds(InflateHand.current, collider);
        }

        static bool Holds(Component held, Collider collider)
        {
            return held != null && collider.transform.IsChildOf(held.transform);
        }

        private void OnTriggerEnter(Collider other)
        {
            ICollectable collectable = other.GetComponentInParent<ICollectable>();
            if (collectable != null)
            {
                collectable.Collect();
            }
        }
    }
}
