/*
 * Defines a plot card whose single override over BasePlotCardSetting makes it cost Metacurrency;
 * every other behavior is inherited.
 */
using UnityEngine;

using MelleVel.DataTypes;
using MelleVel.State;


using MelleVel.Assets;
using MelleVel.Settings;
using MelleVel.Localization;


using Newtonsoft.Json;

using MelleVel.Localization;
using MelleVel.Settings.Elements.Cards.Base;

namespace MelleVel.Settings.Elements.Cards.Plot {
    public class PlotGoldBarCardSetting : BasePlotCardSetting {


        public PlotGoldBarCardSetting()
        {
        }


        #region Card Plot Settings Overrides

        public override CurrencyTypes CurrencyType
        {
            get{ return CurrencyTypes.Metacurrency; }
        }

        #endregion

    }
}
