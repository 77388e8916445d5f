/*
 * Holds a JSON-loaded harvest bonus entry, an index and a bonus amount. It is exposed through the
 * card-setting base type as a Global card priced in Seed currency.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

using MelleVel.DataTypes;
using MelleVel.Settings.Elements.Cards.Base;
using MelleVel.State;

using MelleVel.Assets;
using MelleVel.Localization;

using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Cards.Global;


namespace MelleVel.Settings.Elements.Cards {

    public class HarvestBonusCardSetting : BaseCardSetting {

        public HarvestBonusCardSetting()
        {
        }


        #region Card Settings Overrides

        [Newtonsoft.Json.JsonIgnore]
        public override CurrencyTypes CurrencyType {
            get { return CurrencyTypes.Seed; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public override CardTypes CardType {
            get{ return CardTypes.Global; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public override Sprite IconSprite
        {
            get
            {
                // This card supplies no icon; callers get null.
                return null;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public override LocalizedTextParameters LocalizedDescription {
            get {
                // An empty string is converted implicitly to LocalizedTextParameters, so the card
                // carries no description text.
                var card_desc = string.Empty;
                return card_desc;
            }
        }

        #endregion



        #region HarvestBonusCardSetting Specific Properties

        /// <summary>
        /// Both values are read from JSON; nothing in this class interprets them.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("index")]
        public int Index { get; set; }

        [Newtonsoft.Json.JsonProperty("bonus")]
        public double Bonus { get; set; }
    
        #endregion
    }

}
