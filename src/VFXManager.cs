using UnityEngine;

/// <summary>
/// Spawns the one-shot effects: a poof of smoke when something appears, vanishes or is fixed, a
/// burst of debris when a part breaks, and an impact where a tool or bat hits. The scene sets the
/// effect prefabs; each spawned effect is destroyed after effectLifetime seconds.
/// </summary>
public class VFXManager : MonoBehaviour
{
    public static VFXManager instance;

    public GameObject poofEffect;
    public GameObject breakEffect;
    public GameObject hitEffect;
    public float effectLifetime = 5f;

    private void Awake()
    {
        instance = this;
    }

    public void OnPoof(Vector3 point)
    {
        Spawn(poofEffect, point, Quaternion.identity);
    }

    public void OnBreak(Vector3 point)
    {
        Spawn(breakEffect, point, Quaternion.identity);
    }

    /// <summary>
    /// The impact faces out of the surface along its normal.
    /// </summary>
    public void OnHit(Vector3 point, Vector3 normal)
    {
        Spawn(hitEffect, point, normal != Vector3.zero ? Quaternion.LookRotation(normal) : Quaternion.identity);
    }

    /// <summary>
    /// An effect the scene left unset is skipped.
    /// </summary>
    void Spawn(GameObject effect, Vector3 point, Quaternion rotation)
    {
        if (!effect)
        {
            return;
        }
        GameObject spawned = Instantiate(effect, point, rotation);
        Destroy(spawned, effectLifetime);
    }
}
