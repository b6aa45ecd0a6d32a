/*
 * A drinkable item: a left click starts the drink animation and sound, and 1.5 seconds later
 * deselects and hides the item. A drunk drink adds 20 to a shared static total and grants an
 * achievement, while a plain one turns off eye blinking in the UI.
 */
using SUPERCharacter;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
public class Coffee : MonoBehaviour
{
    public Animator animator;
    public bool drunk;
    public static float drunkAmount;
    private void Awake()
    {
        animator = GetComponentInParent<Animator>();
    }
    void Update()
    {
        // While the Deactivate invoke is pending, further clicks are ignored for the 1.5-second
        // drink.
        if (Input.GetKeyDown(KeyCode.Mouse0) && !IsInvoking("Deactivate"))
        {
            animator.SetTrigger("Use");
            Invoke("Deactivate", 1.5f);
            SoundManager.instance.PlaySound(SoundManager.SoundType.Drink, 1);
            if (drunk)
            {
                drunkAmount += 20;
            }
            else
            {
                UIManager.instance.canEyeBlink = false;
            }
            if (drunk)
            {
                AchievementManager.instance.SetAchievement("Get Drunk");
            }
        }
    }
    void Deactivate()
    {
        PlayerEquipment.instance.OnDeselect(false);
        gameObject.SetActive(false);
    }
}
