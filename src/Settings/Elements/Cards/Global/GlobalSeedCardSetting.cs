/*
 * Defines a global card whose single override over BaseGlobalCardSetting makes it cost the Seed
 * currency; all other behavior is inherited.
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
    public class GlobalSeedCardSetting : BaseGlobalCardSetting {

        public GlobalSeedCardSetting()
        {
        }



        #region Card Settings Overrides

        public override CurrencyTypes CurrencyType
        {
            get{ return CurrencyTypes.Seed; }
        }

        #endregion
    }
}
