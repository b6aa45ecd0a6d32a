/*
 * Cigarettes register in a shared static list and, some seconds after spawning, either set a fire
 * or burn out. Start adds each one and OnDestroy removes it, so HasNearest only sees cigarettes
 * that have started and not yet been destroyed.
 */
using SUPERCharacter;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
public class Cigarette : MonoBehaviour
{
    public static List<Cigarette> cigarettes = new List<Cigarette>();
    /// <summary>
    /// Counts rather than tests: returns how many live cigarettes lie strictly within 10 units of
    /// point, skipping destroyed entries still in the list.
    /// </summary>
    public static int HasNearest(Vector3 point)
    {
        int c = 0;
        for (int i = 0; i < cigarettes.Count; i++)
        {
            if (cigarettes[i] && Vector3.Distance(cigarettes[i].transform.position, point) < 10f)
            {
                c++;
            }
        }
        return c;
    }
    IEnumerator Start()
    {
        cigarettes.Add(this);
        // Integer Random.Range excludes its top value, so the wait is a whole 15 to 29 seconds.
        yield return new WaitForSeconds(Random.Range(15, 30));
        // Fire needs all four conditions: the cigarette is not the currently held Pickable, a roll
        // of 0..29 out of 100 (30 in 100), nothing inside a 0.7-radius sphere one unit up, and no
        // sprinkler within 15 units; otherwise it only burns out.
        if (Pickable.current != GetComponent<Pickable>() && Random.Range(0, 100) < 30 && !Physics.CheckSphere(transform.position + Vector3.up, 0.7f, Physics.AllLayers) && !Sprinkler.GetNearest(transform.position, 15f))
        {
                Instantiate(GameManager.instance.fire, transform.position, GameManager.instance.fire.transform.rotation);
            Destroy(gameObject);
        }
        else
        {
            GetComponent<MeshRenderer>().material.DisableKeyword("_EMISSION");
            if (GetComponentInChildren<ParticleSystem>())
            {
                GetComponentInChildren<ParticleSystem>().Stop();
            }
        }
    }
    private void OnDestroy()
    {
        cigarettes.Remove(this);
    }
}
