/*
 * Shows a floating marker that bobs on a curve and turns its forward axis away from the camera
 * while the camera is within 100 units. Once the camera first comes within 6 units, the marker
 * shrinks over two seconds and stores uniqueName in PlayerPrefs, so in later sessions Start hides
 * it. Any stored key with that name keeps the marker hidden, so each marker needs its own name.
 */
using UnityEngine;

public class ShowUntilGetCloserOnce : MonoBehaviour
{
    public string uniqueName;
    private float t;
    private float destroyT;
    private Vector3 scale;
    private float y;
    public AnimationCurve mCurveY;

    private void Start()
    {
        scale = transform.localScale;
        y = transform.localPosition.y;
        if (PlayerPrefs.HasKey(uniqueName))
        {
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if(AdminPanel.disableUI)
        {
            gameObject.SetActive(false);
        }

        float dis = Vector3.Distance(transform.position, Camera.main.transform.position);
        if (dis < 6)
        {
            // It shrinks at 0.5 per second, so the full shrink takes two seconds; moving back out
            // of range pauses the shrink and does not reset it.
            destroyT += 0.5f * Time.deltaTime;
            transform.localScale = Vector3.Lerp(scale, Vector3.zero, destroyT);
            if (destroyT >= 1)
            {
                PlayerPrefs.SetInt(uniqueName, 1);
                gameObject.SetActive(false);
            }
        }
        else if (dis < 100)
        {
            Vector3 direction = transform.position - Camera.main.transform.position;
            transform.rotation = Quaternion.LookRotation(direction);
            // PingPong moves t from 0 to 1 and back, one full cycle every five seconds at the 0.4
            // speed.
            t = Mathf.PingPong(Time.time * 0.4f, 1f);
            Vector3 v = transform.localPosition;
            v.y = y + mCurveY.Evaluate(t);
            transform.localPosition = v;
        }
    }
}
