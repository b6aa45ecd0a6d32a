/*
 * Each time it is enabled, it hides every panel listed in panels.
 */
using UnityEngine;

public class MinigamesPanel : MonoBehaviour
{
    public Transform[] panels;

    private void OnEnable()
    {
        for (int i = 0; i < panels.Length; i++)
        {
            panels[i].gameObject.SetActive(false);
        }
    }
}
