/*
 * Keeps a static registry of security cameras for nearest-camera lookups, and turns each camera's
 * animator off while an electric bill is outstanding.
 */
using System.Collections.Generic;
using SUPERCharacter;
using UnityEngine;

public class SecurityCamera : MonoBehaviour
{
    public static List<SecurityCamera> Cameras = new List<SecurityCamera>();
    public Camera cam;
    public Animator animator;


    /// <summary>
    /// Returns the closest camera strictly within tolerance, or null. For example, with tolerance
    /// 10 and cameras at 4 and 7, it returns the one at 4.
    /// </summary>
    public static SecurityCamera GetNearest(Vector3 p, float tolerance)
    {
        float nearest = tolerance;
        SecurityCamera nearestCamera = null;
        for (int i = 0; i < Cameras.Count; i++)
        {
            var securityCamera = Cameras[i];
            float distance = Vector3.Distance(p, securityCamera.transform.position);
            if (distance < nearest)
            {
                nearest = distance;
                nearestCamera = securityCamera;
            }
        }
        return nearestCamera;
    }

    private void Start()
    {
        // Replaces the animator assigned in the inspector with the first Animator found in the
        // children.
        animator = GetComponentInChildren<Animator>();
        Cameras.Add(this);
    }

    private void OnDestroy()
    {
        Cameras.Remove(this);
    }

    private void Update()
    {
        // Checks only every 50th frame, so a bill change takes effect within 50 frames.
        if (Time.frameCount % 50 == 0)
        {
            if (BillsManager.instance.HasElectricBill())
            {
                animator.enabled = false;
                return;
            }
            animator.enabled = true;
        }
    }
}
