/*
 * Shows a portal that grows and plays its particles while the main camera is within 30 units, and
 * shrinks and stops them otherwise. It also reacts each time the first-person player walks into
 * its trigger.
 */
using UnityEngine;
using Group3d.Notifications;
using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using UnityEngine.Localization.Settings;

public class Portal : MonoBehaviour
{
    public ParticleSystem pt;
    int enterCount = 0;
    void Update()
    {
        if (Vector3.Distance(Camera.main.transform.position, transform.position) < 30f)
        {
            // Easing by three times the frame time moves the scale steadily toward the target
            // without landing on it exactly. Passing true to Play and Stop includes child particle
            // systems.
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, Time.deltaTime * 3f);
            if (!pt.isPlaying)
            {
                pt.Play(true);
            }
        }
        else
        {
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, Time.deltaTime * 3f);
            if (pt.isPlaying)
            {
                pt.Stop(true);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<Demo_FirstPersonController>())
        {
            // A message appears only on the first entry and on the fourth, when the count is 3,
            // while the achievement is set on every entry.
            if (enterCount == 0)
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Unfortunately we can't tell that"));
            }
            else if (enterCount == 3)
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Are you really going to keep trying?"));
            }
            AchievementManager.instance.SetAchievement("Found The Portal");
            enterCount++;
        }
    }
}
