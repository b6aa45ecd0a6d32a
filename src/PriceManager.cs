/*
 * Keeps a price multiplier with lower and upper bounds for each price category. GetPrice returns
 * the entry for a type, creating a default entry (1, between 0.5 and 1.5) and adding it to the
 * list when none exists, so later calls and saves include it. The whole list is saved and loaded
 * under the "Prices" key.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class PriceManager : MonoBehaviour
{
    public static PriceManager instance;
    [Serializable]
    public class Price
    {
        public PriceType type;
        public float multiplier = 1;
        public float minMultiplier = 0.5f;
        public float maxMultiplier = 1.5f;
    }
    [Serializable]
    public enum PriceType
    {
        Fuel,
        Grocery,
        Wash,
        Repair,
        Electric,
        ArcadeMachine,
        Inflate
    }
    /// <summary>
    /// Duplicate types are possible; GetPrice returns the first match.
    /// </summary>
    public List<Price> prices = new List<Price>();
    public Price GetPrice(PriceType type)
    {
        foreach(Price price in prices)
        {
            if(price.type == type)
            {
                return price;
            }
        }
        // The new entry is added to the list, so it is included the next time prices are saved.
        Price newPrice = new Price();
        newPrice.type = type;
        newPrice.minMultiplier = 0.5f;
        newPrice.multiplier = 1;
        newPrice.maxMultiplier = 1.5f;
        prices.Add(newPrice);
        return newPrice;
    }
    private void Awake()
    {
        instance = this;
    }
    private void Start()
    {
        SaveManager.OnLoad += OnLoad;
        SaveManager.OnSave += OnSave;
    }
    private void OnDestroy()
    {
        SaveManager.OnLoad -= OnLoad;
        SaveManager.OnSave -= OnSave;
    }
    private void OnLoad()
    {
        // The current list is kept when no "Prices" key exists.
        prices = ES3.Load("Prices", prices);
    }
    private void OnSave()
    {
        ES3.Save("Prices", prices);
    }
}
