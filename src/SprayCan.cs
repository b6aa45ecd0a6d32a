/*
 * While the left mouse button is held, plays the spray's particles and sound, raises the current
 * smell area's value by 10 per second and wears the held equipment. The smell meter eases toward
 * visible inside an area and hidden outside one.
 */
using UnityEngine;

public class SprayCan : MonoBehaviour
{
    public static SprayCan instance;

    public ParticleSystem particle;
    public AudioSource audioSource;

    public static bool Active()
    {
        // True only when an instance exists and its object is active in the hierarchy.
        return instance && instance.gameObject.activeInHierarchy;
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDisable()
    {
        // Hides the meter at once, because Update no longer runs to fade it out.
        UIManager.instance.smellCanvasGroup.alpha = 0f;
    }

    private void Update()
    {
        if (Input.GetKey(KeyCode.Mouse0))
        {
            if (!particle.isPlaying) particle.Play();
            if (!audioSource.isPlaying) audioSource.Play();
            if (SmellArea.current) SmellArea.current.smell += Time.deltaTime * 10f;

            if (PlayerEquipment.instance.GetCurrent())
                PlayerEquipment.instance.GetCurrent().OnUse(Time.deltaTime * 1f);
        }
        else
        {
            if (particle.isPlaying) particle.Stop();
            if (audioSource.isPlaying) audioSource.Stop();
        }

        if (SmellArea.current)
        {
            UIManager.instance.smellCanvasGroup.alpha =
                Mathf.Lerp(UIManager.instance.smellCanvasGroup.alpha, 1f, Time.deltaTime * 6f);
            UIManager.instance.smellSlider.value = SmellArea.current.smell;
        }
        else
        {
            UIManager.instance.smellCanvasGroup.alpha =
                Mathf.Lerp(UIManager.instance.smellCanvasGroup.alpha, 0f, Time.deltaTime * 6f);
        }
    }
}
