/*
 * Bit flags for currencies: None is 1, Coins 2, Cash 4, Gems 8 and GoldBars 16. This makes All 30
 * and Basic 14.
 */
using System;

namespace MelleVel.Base
{
    [Flags]
    public enum InventoryFlag
    {
        None = 1 << 0,
        Coins = 1 << 1,
        Cash = 1 << 2,
        Gems = 1 << 3,
        GoldBars = 1 << 4,
        All = Coins | Cash | Gems | GoldBars,
        Basic = Coins | Cash | Gems,
        /// <summary>
        /// These two are aliases: CrateOpenLocal equals All, and InventoryCurrencyVisible equals
        /// Basic.
        /// </summary>
        CrateOpenLocal = All,
        InventoryCurrencyVisible = Coins | Cash | Gems,
    }
}
