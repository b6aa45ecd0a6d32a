// Stand-in for the SUPER Character package's interaction interfaces, in the shapes the game gave
// them: what the player can use by looking at it and pressing its key, what a worker can use, and
// what the player collects by walking into it.
using UnityEngine;

namespace SUPERCharacter
{
    /// <summary>
    /// Something the player uses by looking at it: Show runs every frame while aimed at, Interact
    /// when InteractKey goes down and Usable is true.
    /// </summary>
    public interface IInteractable
    {
        KeyCode InteractKey();
        bool Usable();
        void Interact();
        void Show();
    }

    /// <summary>
    /// Something a worker uses; AssignedWorker is the worker heading for it.
    /// </summary>
    public interface NPCIInteractable
    {
        Worker AssignedWorker { get; set; }
        bool NPCCanInteract();
        void NPCInteract();
    }

    /// <summary>
    /// Something the player collects by walking into it.
    /// </summary>
    public interface ICollectable
    {
        void Collect();
    }
}
