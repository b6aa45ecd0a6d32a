/*
 * Exposes the last Plunger to wake as a static instance; Active reports whether that instance
 * exists and is active in the hierarchy.
 */
using UnityEngine;

public class Plunger : MonoBehaviour
{
    public static Plunger instance;
    public LayerMask layerToHit;
    public static bool Active()
    {
        return instance && instance.gameObject.activeInHierarchy;
    }
    private void Awake()
    {
        instance = this;
    }
}
