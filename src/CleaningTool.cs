/*
 * Puts the left mouse button state into a static flag that Cleanable reads, drives the holder's
 * animator, plays a cleaning sound at most every 0.6 seconds while the button is held, and wears
 * the equipped item by 0.4 per second of use.
 */
using SUPERCharacter;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
public class CleaningTool : MonoBehaviour
{
    public Animator animator;
    public static bool active;
    private float lastSoundTime;
    private void Awake()
    {
        animator = GetComponentInParent<Animator>();
    }
    private void Update()
    {
        // Rewritten every frame, so it is true only while the button is down.
        active = Input.GetKey(KeyCode.Mouse0);
        animator.SetBool("Using", active);
        if (active && Time.time > lastSoundTime + 0.6f)
        {
            lastSoundTime = Time.time;
            SoundManager.instance.PlaySound(SoundManager.SoundType.Cleaning, 1);
        }
        if (PlayerEquipment.instance.GetCurrent() && active)
        {
            PlayerEquipment.instance.GetCurrent().OnUse(Time.deltaTime * 0.4f);
        }
    }
}
