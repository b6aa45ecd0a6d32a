/*
 * Dirt spots fade or shrink while the active cleaning tool touches them, or vanish at once when an
 * NPC worker handles them, and come back ten to twenty minutes later. Hiding and the respawn timer
 * always go together, and the timer runs on the player character's object because coroutines don't
 * run on an inactive object.
 */
using SUPERCharacter;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
public class Cleanable : MonoBehaviour, NPCIInteractable
{
    private DecalProjector decalProjector;
    private Vector3 startScale;
    private Worker _assignedWorker;
    private void Awake()
    {
        decalProjector = GetComponent<DecalProjector>();
        startScale = transform.localScale;
    }
    public Worker AssignedWorker
    {
        get => _assignedWorker;
        set => _assignedWorker = value;
    }
    public bool NPCCanInteract()
    {
        return gameObject.activeInHierarchy;
    }
    public void NPCInteract()
    {
        SUPERCharacterAIO.instance.StartCoroutine(Respawn());
        gameObject.SetActive(false);
        // Clears the worker link as it hides; unlike OnClean, this path plays no poof effect.
        AssignedWorker = null;
    }
    public void OnClean(float multiplier)
    {
        if (decalProjector)
        {
            // Each call moves fadeFactor a share of the way toward 0: at 60 fps with multiplier 1,
            // 1 becomes 1 - 0.05 = 0.95, so the fade slows as it nears the 0.1 cut-off.
            decalProjector.fadeFactor = Mathf.Lerp(decalProjector.fadeFactor, 0, Time.deltaTime * 3f * multiplier);
            if (decalProjector.fadeFactor <= 0.1f)
            {
                SUPERCharacterAIO.instance.StartCoroutine(Respawn());
                VFXManager.instance.OnPoof(transform.position);
                gameObject.SetActive(false);
                // Hidden, it takes its full look back for whenever it returns.
                decalProjector.fadeFactor = 1;
            }
        }
        else
        {
            // Without a decal, the object itself shrinks the same way until its x scale reaches
            // 0.25, then gets its Awake scale back while hidden.
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, Time.deltaTime * 3f * multiplier);
            if(transform.localScale.x <= 0.25f)
            {
                SUPERCharacterAIO.instance.StartCoroutine(Respawn());
                VFXManager.instance.OnPoof(transform.position);
                gameObject.SetActive(false);
                transform.localScale = startScale;
            }
        }
    }
    private void OnTriggerStay(Collider other)
    {
        // Needs a CleaningTool among the touching collider's parents and also the static active
        // flag, which is true while the mouse button is held.
        if (other.GetComponentInParent<CleaningTool>() && CleaningTool.active)
        {
            OnClean(1f);
        }
    }
    IEnumerator Respawn()
    {
        // Integer range, so the wait is 600 to 1199 seconds.
        yield return new WaitForSeconds(Random.Range(10*60, 20*60));
        if (decalProjector)
        {
            decalProjector.fadeFactor = 1;
        }
        gameObject.SetActive(true);
    }
}
