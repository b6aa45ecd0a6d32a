/*
 * An automatic sprinkler checks every two seconds for a fire within 25 units and wears it down
 * over time, unless BillsManager reports a water bill. Each sprinkler joins a static registry,
 * which GetNearest searches, and leaves it when destroyed. A flag keeps one extinguish run at a
 * time per sprinkler.
 */
using System.Collections;
using System.Collections.Generic;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using UnityEngine;

public class Sprinkler : MonoBehaviour
{
    public static List<Sprinkler> sprinklers = new List<Sprinkler>();

    private AudioSource source;
    private float lastCheckTime;
    private bool extinguishing;

    public static Sprinkler GetNearest(Vector3 point, float maxDistance = 10f)
    {
        Sprinkler result = null;
        // Starting from maxDistance means only sprinklers strictly closer are counted, and null
        // comes back when there are none.
        var distance = maxDistance;
        foreach (var sprinkler in sprinklers)
        {
            var newDistance = Vector3.Distance(point, sprinkler.transform.position);
            if (newDistance < distance)
            {
                distance = newDistance;
                result = sprinkler;
            }
        }

        return result;
    }

    private IEnumerator Start()
    {
        // A sprinkler that belongs to a building part is registered only once that part is PLACED,
        // so GetNearest never returns an unplaced one.
        if (GetComponentInParent<BuildingPart>())
            yield return new WaitUntil(() =>
                GetComponentInParent<BuildingPart>().State == BuildingPart.StateType.PLACED);

        sprinklers.Add(this);
        source = GetComponentInChildren<AudioSource>();
    }

    private void Update()
    {
        if (!extinguishing && Time.time > lastCheckTime + 2f)
        {
            lastCheckTime = Time.time;
            var nearest = Fire.GetNearest(transform.position, 25f, 0.25f);
            if (nearest && !BillsManager.instance.HasWaterBill())
                StartCoroutine(Extinguish(nearest));
        }
    }

    private IEnumerator Extinguish(Fire fire)
    {
        extinguishing = true;
        foreach (var particleSystem in GetComponentsInChildren<ParticleSystem>())
            particleSystem.Play(true);
        if (source) source.Play();
        // Drains 0.2 per second, so a fireAmount of 1 takes about five seconds, and the fire is
        // destroyed afterwards only if it still exists.
        while (fire.fireAmount > 0f)
        {
            fire.fireAmount -= Time.deltaTime * 0.2f;
            yield return new WaitForEndOfFrame();
        }

        if (fire) Destroy(fire.gameObject);
        foreach (var particleSystem in GetComponentsInChildren<ParticleSystem>())
            particleSystem.Stop();
        if (source) source.Stop();
        extinguishing = false;
    }

    private void OnDestroy()
    {
        if (sprinklers.Contains(this)) sprinklers.Remove(this);
    }
}
