/*
 * Global card priced in Metacurrency; BaseGlobalCardSetting supplies its description and, for this
 * currency, the cash-variant booster icon names.
 */
using MelleVel.DataTypes;
using MelleVel.Settings.Elements.Cards.Base;
using Newtonsoft.Json;
using UnityEngine;

namespace MelleVel.Settings.Elements.Cards.Global
{
    public class GlobalGoldBarCardSetting : BaseGlobalCardSetting
    {
        public GlobalGoldBarCardSetting()
        {
        }

        public override CurrencyTypes CurrencyType => CurrencyTypes.Metacurrency;
    }
}
