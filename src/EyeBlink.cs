using UnityEngine;

/// <summary>
/// A tired blink over the screen: UIManager switches this object on, the lids close and open once
/// over blinkDuration seconds, and the object switches itself off again.
/// </summary>
public class EyeBlink : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public float blinkDuration = 1.5f;

    float t;

    private void OnEnable()
    {
        if (!canvasGroup)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
        t = 0f;
        canvasGroup.alpha = 0f;
    }

    private void Update()
    {
        t += Time.deltaTime;
        // The lids are fully closed halfway through.
        canvasGroup.alpha = Mathf.Sin(Mathf.Clamp01(t / blinkDuration) * Mathf.PI);
        if (t >= blinkDuration)
        {
            canvasGroup.alpha = 0f;
            gameObject.SetActive(false);
        }
    }
}
