/*
 * A fire that grows for 180 seconds and then dies down, while its light and particles scale with
 * fireAmount from 0 to 1. While it grows, every 5 seconds it deals 5 damage to Durability objects
 * in a radius of 7 times fireAmount. Fires register in a static list so GetNearest can find them.
 * A worker puts one out by destroying it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fire : MonoBehaviour, SUPERCharacter.NPCIInteractable
{
    public static List<Fire> fires = new List<Fire>();
    public float fireAmount;

    private Light light;
    private ParticleSystem[] particleSystems;

    bool canDestroy;
    float lastDamageTime;
    /// <summary>
    /// Linear scan; a fire exactly at maxDistance, or with fireAmount at or below minAmount, is
    /// skipped.
    /// </summary>
    public static Fire GetNearest(Vector3 point, float maxDistance = 25, float minAmount = 0.25f)
    {
        Fire nearest = null;
        float distance = maxDistance;
        foreach (Fire fire in fires)
        {
            float newDistance = Vector3.Distance(point, fire.transform.position);
            if (newDistance < distance && fire.fireAmount > minAmount)
            {
                distance = newDistance;
                nearest = fire;
            }
        }
        return nearest;
    }

    IEnumerator Start()
    {
        lastDamageTime = Time.time;
        fires.Add(this);
        particleSystems = GetComponentsInChildren<ParticleSystem>();
        light = GetComponentInChildren<Light>();

        yield return new WaitForSeconds(180);

        canDestroy = true;
    }

    private void Update()
    {
        if (canDestroy)
        {
            // 0.05 per second, so a full fire takes 20 s to burn out.
            fireAmount -= Time.deltaTime * 0.05f;
            if (fireAmount <= 0)
            {
                Destroy(gameObject);
                return;
            }
        }
        else
        {
            // From 0, reaching the 0.2 damage threshold takes 4 s and full strength 20 s.
            fireAmount += Time.deltaTime * 0.05f;

            if(fireAmount > 0.2f && Time.time > lastDamageTime + 5)
            {
                lastDamageTime = Time.time;
                // Example: fireAmount 0.5 gives a 3.5 unit damage radius.
                var durabilities = Durability.Get(transform.position, 7 * fireAmount);
                foreach (var durability in durabilities)
                {
                    durability.OnTakeDamage(5);
                }
            }
        }
        fireAmount = Mathf.Clamp(fireAmount, 0, 1);

        // 0 gives intensity 2, 0.5 gives 16 and 1 gives 30.
        light.intensity = Mathf.Lerp(2, 30, fireAmount);
        for (int i = 0; i < particleSystems.Length; i++)
        {
            var emission = particleSystems[i].emission;
            emission.rateOverTimeMultiplier = 30 * fireAmount;
        }
    }

    private void OnDestroy()
    {
        fires.Remove(this);
    }

    private Worker _assignedWorker;
    public Worker AssignedWorker
    {
        get
        {
            return _assignedWorker;
        }
        set
        {
            _assignedWorker = value;
        }
    }
    public bool NPCCanInteract()
    {
        return enabled;
    }

    public void NPCInteract()
    {
        AssignedWorker = null;
        Destroy(gameObject);
    }
}
