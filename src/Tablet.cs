/*
 * Deactivates its own game object in Start, so it begins hidden even if it is placed active in the
 * scene.
 */
using UnityEngine;

public class Tablet : MonoBehaviour
{
    void Start()
    {
        gameObject.SetActive(false);
    }
}
