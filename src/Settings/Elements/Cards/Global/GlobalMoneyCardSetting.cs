/*
 * Defines a global card whose single override over BaseGlobalCardSetting makes it cost the Money
 * currency; everything else comes from the base class.
 */
using UnityEngine;

using MelleVel.DataTypes;
using MelleVel.State;


using MelleVel.Assets;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Cards.Base;
using MelleVel.Localization;

using Newtonsoft.Json;

namespace MelleVel.Settings.Elements.Cards.Global {
    public class GlobalMoneyCardSetting : BaseGlobalCardSetting {

        public GlobalMoneyCardSetting()
        {
        }


        #region Card Settings Overrides

        public override CurrencyTypes CurrencyType
        {
            get{ return CurrencyTypes.Money; }
        }

        #endregion



    }
}
