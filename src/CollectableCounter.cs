using TMPro;
using UnityEngine;

/// <summary>
/// Counts the gems the player has collected and shows the count against the gems placed in the
/// scene.
/// </summary>
public class CollectableCounter : MonoBehaviour
{
    public static CollectableCounter instance;

    public TextMeshProUGUI countText;
    public int count;

    int total;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // Taken once at start, so the total stays fixed as gems are collected and destroyed.
        total = FindObjectsOfType<CollectableGem>(true).Length;
        Refresh();
    }

    public void AddToCount()
    {
        count++;
        Refresh();
    }

    void Refresh()
    {
        if (countText)
        {
            countText.text = string.Format("{0}/{1}", count, total);
        }
    }
}
