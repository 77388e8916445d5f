/*
 * Abstract base for card settings: each card has a key, a price and a booster read from JSON,
 * while subclasses fix the currency and card type and compute the icon and localized description.
 * PlayerStateManager and LocationManager are filled by Zenject and are needed by subclass getters
 * that read player or location state.
 */
using MelleVel.DataTypes;
using Newtonsoft.Json;
using UnityEngine;
using System;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.State;
using Zenject;

namespace MelleVel.Settings.Elements.Cards.Base
{
    public abstract class BaseCardSetting
    {
        protected BaseCardSetting()
        {
        }

        [NonSerialized]
        [JsonIgnore]
        [Inject]
        protected PlayerStateManager PlayerStateManager;
        
        [NonSerialized]
        [JsonIgnore]
        [Inject]
        protected LocationManager LocationManager;

        [JsonProperty("key")]
        public string Key { get; set; }
        
        [JsonProperty("price")]
        public Currency Price { get; set; }

        [JsonIgnore]
        public abstract CurrencyTypes CurrencyType { get; }
        
        [JsonIgnore]
        public abstract CardTypes CardType { get; }

        [JsonProperty("booster")]
        public Booster Booster { get; set; }

        [JsonIgnore]
        public abstract Sprite IconSprite { get; }

        [JsonIgnore]
        public abstract LocalizedTextParameters LocalizedDescription { get; }
    }
}
