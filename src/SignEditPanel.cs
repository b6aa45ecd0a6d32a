/*
 * Opens for one sign, then writes the entered text to it and closes when OnChanged is called;
 * Initialize must come first.
 */
using TMPro;
using UnityEngine;

public class SignEditPanel : MonoBehaviour
{
    private Sign current;

    public void Initialize(Sign sign)
    {
        current = sign;
        gameObject.SetActive(true);
    }

    public void OnChanged(string str)
    {
        current.text = str;
        gameObject.SetActive(false);
    }
}
