/*
 * Booster kinds 0 to 11, with None 0 as the default. The Permanent variants are separate members
 * from Profit and ProductionTime.
 */
using UnityEngine;

namespace MelleVel.Settings.Elements
{
    public enum BoosterTypes
    {
        None,
        ProductionTime,
        Profit,
        AutoCollect,
        CashBoost,
        AddProductLevel,
        InstantCash,
        MoveTime,
        CashEarned,
        GemOfferBundle,
        PermanentProfit,
        PermanentProductionTime,
    }
}
