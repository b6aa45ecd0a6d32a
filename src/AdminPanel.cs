/*
 * Serves as a debug or admin panel. While it is enabled, the cursor is unlocked and visible;
 * disabling it locks and hides the cursor again. Its handlers switch the player's object between
 * first-person control and free-camera control, set a shared static UI flag, overwrite the money
 * target, and change the free-camera speed.
 */
using EasyBuildSystem.Examples.Bases.Scripts;
using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using SUPERCharacter;
using UnityEngine;

public class AdminPanel : MonoBehaviour
{
    /// <summary>
    /// Static, so other code can read it without a reference to this panel. Only OnDisableUI writes
    /// it here.
    /// </summary>
    public static bool disableUI;

    private void OnEnable()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
    private void OnDisable()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    /// <summary>
    /// Passing true turns off the first-person camera and controller and turns on the free camera.
    /// Passing false does the reverse.
    /// </summary>
    public void OnFly(bool value)
    {
        SUPERCharacterAIO.instance.GetComponent<Demo_FirstPersonCamera>().enabled = !value;
        SUPERCharacterAIO.instance.GetComponent<Demo_FirstPersonController>().enabled = !value;
        SUPERCharacterAIO.instance.GetComponent<Demo_FreeCamera>().enabled = value;
    }
    public void OnDisableUI(bool value)
    {
        disableUI = value;
    }
    public void OnMoneyAdd(string input)
    {
        // Input that does not parse as an int is ignored. A parsed value replaces targetCount
        // instead of adding to it, so "500" sets it to 500.
        if (int.TryParse(input, out int money))
        {
            MoneyUI.instance.targetCount = money;
        }
    }
    public void OnSpeedChanged(float value)
    {
        SUPERCharacterAIO.instance.GetComponent<Demo_FreeCamera>().speedMultiplier = value;
    }
}
