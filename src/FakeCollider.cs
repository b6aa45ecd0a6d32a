/*
 * Keeps a separate, unparented box collider on layer 26 that copies this object's BoxCollider
 * shape and follows its world position and rotation every LateUpdate. It is created on the first
 * enable, shown and hidden with this component, and destroyed along with it. The two boxes ignore
 * each other.
 */
using UnityEngine;

public class FakeCollider : MonoBehaviour
{
    BoxCollider col;

    private void OnEnable()
    {
        if (col)
        {
            col.gameObject.SetActive(true);
        }
        else if(GetComponent<BoxCollider>())
        {
            col = new GameObject("Fake Collider").AddComponent<BoxCollider>();
            col.center = GetComponent<BoxCollider>().center;
            col.size = GetComponent<BoxCollider>().size;
            col.gameObject.layer = 26;
            Physics.IgnoreCollision(col, GetComponent<BoxCollider>());
        }
    }
    private void LateUpdate()
    {
        if (!col) return;
        if(!col.enabled) 
            col.enabled = true;

        col.transform.position = transform.position;
        col.transform.rotation = transform.rotation;
    }

    private void OnDisable()
    {
        if (col)
        {
            col.gameObject.SetActive(false);
        }
    }
    private void OnDestroy()
    {
        if (col)
        {
            Destroy(col.gameObject);
        }
    }
}
