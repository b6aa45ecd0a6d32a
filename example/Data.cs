/*
 * Hands the scene's managers their fixed tables in one call: the order catalog and groceries come
 * from the Prefabs passed in, while upgrades, tutorial steps, loans, coins, sounds and prices are
 * built here from inline literals. Build finds each manager with FindObjectOfType and assigns
 * straight to its field, so every one of them must already be in the scene. If one is missing,
 * that lookup returns null, the assignment throws, and no later table is assigned. The private
 * builders only create new arrays and share no state, so each call yields fresh objects.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// The data the managers hold: the catalog and the groceries, the upgrades, the tutorial steps
    /// in the order the game plays them, the bank's loans, the coins to mine, the sounds, the price
    /// multipliers, and the day length.
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// Each assignment replaces the manager's whole field rather than adding to it, so a second
        /// Build leaves only the second set of objects.
        /// </summary>
        public static void Build(Prefabs p)
        {
            // Concat keeps its order, so the item orders fill the start of orderables and the part
            // orders follow: with 3 item orders and 2 part orders, indices 0 to 2 are items and 3
            // to 4 are parts.
            Object.FindObjectOfType<OrderManager>().orderables = p.itemOrders.Concat(p.partOrders).ToArray();
            // ToArray gives the manager its own array, so later changes to the Prefabs list do not
            // reach it.
            Object.FindObjectOfType<GroceryManager>().groceryDatas = p.groceries.ToArray();
            // Each builder below is called once per Build and returns a new array, so no two
            // managers share entries.
            Object.FindObjectOfType<UpgradeManager>().upgrades = Upgrades();
            // The array keeps the order the steps are listed in, so inserting a step shifts the
            // index of every step after it.
            Object.FindObjectOfType<TutorialManager>().tutorials = Tutorials();
            // Three loans, each asking a higher level and charging more interest than the last:
            // 1000 at 10 percent from level 1, 5000 at 15 from level 3, and 20000 at 20 from level
            // 5.
            Object.FindObjectOfType<BankManager>().loans = Loans();
            // Each coin starts with value equal to oldValue, so comparing the two first shows no
            // change. The change-rate and value bounds widen with the coin: Pump Token starts at
            // 2, has a change rate between -0.2 and 0.2, and value bounds of 0.5 and 6.
            Object.FindObjectOfType<CoinManager>().coins = Coins();
            // Each SoundType value gets one Sound named after it, holding a single AudioClip that
            // is created in code and carries the same name.
            Object.FindObjectOfType<SoundManager>().sounds = Sounds();
            // One Price per PriceType value, in enum order, so a new enum value gets its entry
            // without touching this code. Every entry starts at multiplier 1, with a lower bound
            // of 0.5 and an upper bound of 1.5.
            Object.FindObjectOfType<PriceManager>().prices = Enum.GetValues(typeof(PriceManager.PriceType)).Cast<PriceManager.PriceType>()
                .Select(t => new PriceManager.Price { type = t, multiplier = 1, minMultiplier = 0.5f, maxMultiplier = 1.5f }).ToList();
            // One in-game hour lasts one minute.
            Object.FindObjectOfType<EnviroSkyMgr>().Time.cycleLengthInMinutes = 24;
        }

        // Every name the game reads a level of: the player's skills and the station's.
        static Upgrade[] Upgrades()
        {
            // Each tuple is the upgrade's name, whether it belongs to the player or the station,
            // its highest level and its price. For example, Camera Quality goes to level 7 at
            // price 200, while More Vehicle stops at level 3 at price 1000.
            var list = new (string name, UpgradeType type, int max, int price)[]
            {
                ("Working Speed", UpgradeType.Player, 5, 400), ("Bargaining Ability", UpgradeType.Player, 5, 300),
                ("Trader Ability", UpgradeType.Player, 5, 500), ("Gambler", UpgradeType.Player, 3, 750),
                ("Camera Quality", UpgradeType.Player, 7, 200), ("Worker Speed", UpgradeType.Station, 5, 600),
                ("Better Quality Employees", UpgradeType.Station, 3, 800), ("Fuel Tank Capacity", UpgradeType.Station, 5, 700),
                ("More Vehicle", UpgradeType.Station, 3, 1000), ("More On Foot Customer", UpgradeType.Station, 3, 900)
            };
            // Each tuple becomes one Upgrade in the same order, so an upgrade's index in the array
            // is its place in the list above.
            return list.Select(u => new Upgrade { name = u.name, upgradeType = u.type, maxLevel = u.max, price = u.price }).ToArray();
        }

        // The steps in play order. Day one is strict: home, selling the car, the bus to the station,
        // buying, clearing and repairing it, the first sale, trash, a pump and a closet, home to
        // sleep, back to the station. The later steps (required day 2) may be done in any order.
        // PlaceWall is not played: nothing completes it.
        static Tutorial[] Tutorials()
        {
            // Each tuple is the step type, the day it needs, whether it opens the detailed panel,
            // its header and its instruction text. The day-one steps carry day 0 and the later
            // ones day 2. The detailed flag also decides below whether a step gets an icon.
            var steps = new (TutorialType type, int day, bool detailed, string header, string description)[]
            {
                (TutorialType.OpenEmails, 0, true, "Open your emails", "Press TAB to open the tablet and read your mother's email."),
                (TutorialType.ExitBuilding, 0, false, "Go outside", "Leave the house through the front door."),
                (TutorialType.SellCar, 0, true, "Put your car up for sale", "Press F on your car to list it for sale."),
                (TutorialType.WaitForBuyer, 0, false, "Wait for a buyer", "A buyer will come to look at your car."),
                (TutorialType.TalkWithBuyer, 0, false, "Talk with the buyer", "Press E on the buyer and agree on a price."),
                (TutorialType.CompleteSellVehicle, 0, false, "Sell your car", "Accept the offer to sell the car."),
                (TutorialType.ReachToStation, 0, true, "Go to the gas station", "Take the bus at the stop to the station."),
                (TutorialType.BuyStation, 0, true, "Buy the station", "Hold E on the for-sale sign to buy the station."),
                (TutorialType.ClearStation, 0, false, "Clear the station", "Throw the trash in the trash can and sell the junk."),
                (TutorialType.EquipHammer, 0, true, "Pick up the hammer", "Press E on the hammer to put it in your inventory."),
                (TutorialType.RepairMarket, 0, false, "Repair the market", "Hold E on the market with the hammer."),
                (TutorialType.RepairRoof, 0, false, "Repair the roof", "Hold E on the roof with the hammer."),
                (TutorialType.RepairWC, 0, false, "Repair the restroom", "Hold E on the restroom with the hammer."),
                (TutorialType.RepairPump, 0, false, "Repair the pump", "Hold E on the gas pump with the hammer."),
                (TutorialType.OrderCashRegister, 0, true, "Order a cash register", "Open the shop on the tablet and order a cash register."),
                (TutorialType.TakeOrder, 0, false, "Take your order", "Pick up the box the courier brought."),
                (TutorialType.PlaceCashRegister, 0, false, "Place the cash register", "Click to place it in the market."),
                (TutorialType.WaitForCustomer, 0, true, "Wait for a customer", "A car will come to the pump."),
                (TutorialType.TakePump, 0, false, "Take the nozzle", "Hold E on the pump to take the nozzle."),
                (TutorialType.PutPumpToVehicle, 0, false, "Fill up the car", "Press E on the car's tank."),
                (TutorialType.WaitForVehicleToFillUp, 0, false, "Wait for the tank to fill", "The car fills from the station's fuel."),
                (TutorialType.TakePumpFromVehicle, 0, false, "Take the nozzle back", "Press E on the car, then on the pump."),
                (TutorialType.CompleteCashRegister, 0, true, "Take the payment", "Press E on the cash register when the customer is there."),
                (TutorialType.CallTrashVehicle, 0, true, "Call the trash truck", "Press E on the full trash can."),
                (TutorialType.InteractWithTrashVehicle, 0, false, "Empty the trash can", "Hold E on the trash truck."),
                (TutorialType.OrderGasPump, 0, false, "Order a gas pump", "Order a second gas pump on the tablet."),
                (TutorialType.TakeGasPumpOrder, 0, false, "Take the gas pump", "Pick up the gas pump's box."),
                (TutorialType.PlaceGasPump, 0, false, "Place the gas pump", "Click to place it on the forecourt."),
                (TutorialType.OrderCloset, 0, false, "Order a closet", "Order a closet for the market."),
                (TutorialType.TakeClosetOrder, 0, false, "Take the closet", "Pick up the closet's box."),
                (TutorialType.PlaceCloset, 0, false, "Place the closet", "Click to place it in the market."),
                (TutorialType.GoHome, 0, true, "Go home", "It is getting late: take the bus home."),
                (TutorialType.Sleep, 0, false, "Sleep", "Press E on your bed."),
                (TutorialType.GoStation, 0, false, "Go to the station", "Take the bus back to the station."),
                (TutorialType.OrderShelf, 2, true, "Order a shelf", "Order a shelf to sell groceries."),
                (TutorialType.TakeShelfOrder, 2, false, "Take the shelf", "Pick up the shelf's box."),
                (TutorialType.PlaceShelf, 2, false, "Place the shelf", "Click to place it in the market."),
                (TutorialType.OrderCola, 2, false, "Order cola", "Order cola from the market tab."),
                (TutorialType.WaitForColaOrder, 2, false, "Wait for the cola", "The courier brings it to the station."),
                (TutorialType.PlaceGroceryToShelf, 2, false, "Stock the shelf", "Carry the cola box to the shelf and press E."),
                (TutorialType.HirePumper, 2, true, "Hire a pump attendant", "Open the workers app and hire a pump attendant."),
                (TutorialType.OrderFuel, 2, true, "Order fuel", "Open the fuel app and order fuel."),
                (TutorialType.InteractWithFuelVehicle, 2, false, "Unload the fuel", "Hold E on the fuel truck."),
                (TutorialType.UpgradeWC, 2, false, "Upgrade the restroom", "Hold E on the restroom with the hammer to upgrade it."),
                (TutorialType.UpgradePump, 2, false, "Upgrade the pump", "Hold E on the pump with the hammer to upgrade it.")
            };
            // A detailed step's icon comes from Items.Icon with the enum name, so SellCar asks for
            // "SellCar". Every other step gets a null icon, so code that shows icons meets null
            // for those steps.
            return steps.Select(s => new Tutorial
            {
                tutorialType = s.type, requiredDay = s.day, showDetailedTutorial = s.detailed,
                header = s.header, description = s.description, icon = s.detailed ? Items.Icon(s.type.ToString()) : null
            }).ToArray();
        }

        // Bank names are keys of the conversations table; interest in percent.
        static BankManager.Loan[] Loans() => new[]
        {
            new BankManager.Loan { bankName = "Corner Bank", icon = Items.Icon("Corner Bank"), amount = 1000, interest = 10, requiredLevel = 1 },
            new BankManager.Loan { bankName = "City Bank", icon = Items.Icon("City Bank"), amount = 5000, interest = 15, requiredLevel = 3 },
            new BankManager.Loan { bankName = "National Bank", icon = Items.Icon("National Bank"), amount = 20000, interest = 20, requiredLevel = 5 }
        };

        // Coins whose price walks between bounds; the dearer the coin, the longer it takes to mine.
        static Coin[] Coins() => new[]
        {
            new Coin { name = "Petro Coin", value = 0.5f, oldValue = 0.5f, changeRateMin = -0.05f, changeRateMax = 0.05f, minValue = 0.1f, maxValue = 2 },
            new Coin { name = "Pump Token", value = 2, oldValue = 2, changeRateMin = -0.2f, changeRateMax = 0.2f, minValue = 0.5f, maxValue = 6 },
            new Coin { name = "Garage Gold", value = 8, oldValue = 8, changeRateMin = -0.6f, changeRateMax = 0.6f, minValue = 2, maxValue = 20 },
            new Coin { name = "Diesel Dollar", value = 25, oldValue = 25, changeRateMin = -2, changeRateMax = 2, minValue = 8, maxValue = 60 }
        };

        // One sound per type, with a blank clip.
        static SoundManager.Sound[] Sounds() => Enum.GetValues(typeof(SoundManager.SoundType)).Cast<SoundManager.SoundType>()
            .Select(t => new SoundManager.Sound { name = t.ToString(), soundType = t, clips = new[] { new AudioClip { name = t.ToString() } } })
            .ToArray();
    }
}
