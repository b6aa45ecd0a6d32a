/*
 * Turns the object toward the main camera every frame. If the object has a Canvas, the Canvas is
 * hidden beyond 30 units and shown again within that range, and is only switched when its state
 * differs.
 */
using UnityEngine;

public class LookAtToCamera : MonoBehaviour
{
    private Canvas canvas;

    void Start()
    {
        canvas = GetComponent<Canvas>();
    }

    void Update()
    {
        if (canvas)
        {
            float distance = Vector3.Distance(transform.position, Camera.main.transform.position);
            if (distance > 30 && canvas.enabled)
            {
                canvas.enabled = false;
            }
            else if (distance <= 30 && !canvas.enabled)
            {
                canvas.enabled = true;
            }
        }

        transform.LookAt(Camera.main.transform.position);
    }
}
