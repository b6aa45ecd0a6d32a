using UnityEngine;
using UnityEngine.UI;

public class GroceryManager : MonoBehaviour
{
    public static GroceryManager instance;

    public Shelf.GroceryData[] groceryDatas;

    /// <summary>
    /// Returns the first entry with the matching name; an unknown name gives null.
    /// </summary>
    public Shelf.GroceryData GetGroceryData(string groceryName)
    {
        for (int i = 0; i < groceryDatas.Length; i++)
        {
            if (groceryDatas[i].groceryName == groceryName)
            {
                return groceryDatas[i];
            }
        }
        return null;
    }

    private void Awake()
    {
        instance = this;
    }
}
