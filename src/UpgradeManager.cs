/*
 * Keeps one scene-wide array of named upgrades with their levels and saves or restores it through
 * the static SaveManager events. On load, the saved list replaces the inspector array, and
 * OnUpgraded is then called once per stored level of each upgrade. Any inspector entry whose name
 * is missing from the save is appended as a copy, so those entries keep their inspector values
 * after loading.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UpgradeManager : MonoBehaviour
{
    public static UpgradeManager instance;
    public Upgrade[] upgrades;

    /// <summary>
    /// Linear search by name that returns the level of the first match, or 0 when no upgrade has
    /// that name.
    /// </summary>
    public int GetUpgradeLevel(string n)
    {
        foreach (var item in upgrades)
        {
            if (item.name == n)
                return item.level;
        }
        return 0;
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Subscribed here and removed in OnDestroy, so the static events stop calling a destroyed
        // manager.
        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
    }
    void OnDestroy()
    {
        SaveManager.OnSave -= OnSave;
        SaveManager.OnLoad -= OnLoad;
    }

    void OnSave()
    {
        ES3.Save("Upgrades", upgrades.ToList());
    }
    void OnLoad()
    {
        // Snapshot of the inspector array taken before the save overwrites it, used below to
        // restore entries the save lacks.
        List<Upgrade> old = upgrades.ToList();
        {
            // ES3.Load returns the supplied default, the current array, when the "Upgrades" key is
            // absent.
            upgrades = ES3.Load("Upgrades", upgrades.ToList()).ToArray();
        }

        foreach (var item in upgrades)
        {
            for (int i = 0; i < item.level; i++)
            {
                OnUpgraded(item);
            }
        }

        List<Upgrade> list = upgrades.ToList();
        foreach (var item in old)
        {
            // Contains searches the loaded array, so names appended to list in this loop are not
            // rechecked.
            if (!Contains(item.name))
            {
                Upgrade u = new Upgrade();
                u.name = item.name;
                u.level = item.level;
                u.maxLevel = item.maxLevel;
                u.price = item.price;
                u.upgradeType = item.upgradeType;
                list.Add(u);
            }
        }

        upgrades = list.ToArray();

    }
    bool Contains(string n)
    {
        foreach (var item in upgrades)
        {
            if (n == item.name)
                return true;
        }
        return false;
    }

    public void OnUpgraded(Upgrade upgrade)
    {
    }
}
