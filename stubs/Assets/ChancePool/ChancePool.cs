// Stand-in for the ChancePool package: a weighted random pick. Each item is drawn with a chance
// proportional to its weight, using UnityEngine.Random.
using System.Collections.Generic;
using UnityEngine;

public class ChancePool<T>
{
    class Entry
    {
        public T item;
        public float weight;
        public bool keep;
    }

    readonly List<Entry> entries = new List<Entry>();

    /// <summary>
    /// Adds the item with its weight; an item not kept leaves the pool once it is drawn.
    /// </summary>
    public void AddItem(T item, float weight, bool keepAfterPick)
    {
        entries.Add(new Entry { item = item, weight = Mathf.Max(weight, 0), keep = keepAfterPick });
    }

    /// <summary>
    /// Draws an item by weight; the default of T when the pool is empty or weighs nothing.
    /// </summary>
    public T GetItem()
    {
        float total = 0;
        foreach (Entry entry in entries)
        {
            total += entry.weight;
        }
        if (total <= 0)
        {
            return default(T);
        }

        // The roll can land on the total itself; that falls to the last item that weighs.
        float roll = Random.Range(0f, total);
        Entry picked = null;
        foreach (Entry entry in entries)
        {
            if (entry.weight <= 0)
            {
                continue;
            }
            picked = entry;
            if (roll < entry.weight)
            {
                break;
            }
            roll -= entry.weight;
        }
        if (!picked.keep)
        {
            entries.Remove(picked);
        }
        return picked.item;
    }
}
