/*
 * Models a station toilet that customers dirty and the player cleans. At start it joins the
 * nearest StationManager within 200 units, or destroys itself if there is none. Every 60 frames
 * its smell particles follow its Dirtyness state. Interacting while it is dirty and Plunger is
 * active runs a 3-second clearing routine that cleans it, grants experience and wears the current
 * equipment. The coroutine field keeps a second clearing from starting meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization.Settings;

public class Toilet : MonoBehaviour, IInteractable
{
    public StationCustomer customer;
    private StationManager stationManager;

    public Transform sitPosition;

    public Vector3 NavmeshPosition()
    {
        NavMeshHit hit;
        // Samples the navmesh within 3 units of a point one unit to the toilet's right, and
        // returns Vector3.zero when nothing is found.
        if (NavMesh.SamplePosition(transform.position + transform.right, out hit, 3f, NavMesh.AllAreas))
        {
            return hit.position;
        }
        else
        {
            return Vector3.zero;
        }
    }

    public Dirtyness dirtyness;
    public ParticleSystem badSmellParticle;

    void Start()
    {
        stationManager = StationManager.GetNearest(transform.position, 200f);

        dirtyness = GetComponent<Dirtyness>();

        if (!stationManager)
        {
            Destroy(gameObject);
            return;
        }

        stationManager.toilets.Add(this);
    }

    void Update()
    {
        if (Time.frameCount % 60 == 0)
        {
            if (dirtyness.AllClear())
            {
                if (badSmellParticle.isPlaying) badSmellParticle.Stop();
            }
            else
            {
                if (!badSmellParticle.isPlaying) badSmellParticle.Play();
            }
        }
    }

    public void OnUsed()
    {
        // Integer Range(0, 100) yields 0 to 99, so values 31 to 99 make the toilet dirty, a 69 in
        // 100 chance.
        if (Random.Range(0, 100) > 30)
            dirtyness.SetAllDirty();
    }

    public void OnCleared()
    {
        dirtyness.SetAllClear();
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        // Requires Plunger.Active() and no clearing already running.
        return enabled && Plunger.Active() && coroutine == null;
    }

    public GameObject plungerVisual;

    Coroutine coroutine;

    public void Interact()
    {
        if (coroutine != null) return;

        if (!dirtyness.AllClear())
        {
            coroutine = StartCoroutine(Clearing());
        }
    }

    IEnumerator Clearing()
    {
        SoundManager.instance.PlaySound(SoundManager.SoundType.Plunging, 0.4f);

        // The held plunger's mesh is hidden while the plunger model at the toilet is shown; after
        // the wait both are swapped back.
        Plunger.instance.GetComponentInChildren<MeshRenderer>(true).enabled = false;
        plungerVisual.SetActive(true);

        yield return new WaitForSeconds(3);

        plungerVisual.SetActive(false);
        Plunger.instance.GetComponentInChildren<MeshRenderer>(true).enabled = true;

        OnCleared();
        ReputationManager.instance.OnGainExp(2, "Clear Point");

        if (PlayerEquipment.instance.GetCurrent())
        {
            PlayerEquipment.instance.GetCurrent().OnUse(1);
        }

        // Clearing the handle lets Usable and Interact accept the next clearing.
        coroutine = null;
    }

    public void Show()
    {
        if (!dirtyness.AllClear())
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Clear"), InteractKey().ToString());
        }
        else
        {
            UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Already Clean");
        }

        if (IsInvoking("Hide")) CancelInvoke("Hide");
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
