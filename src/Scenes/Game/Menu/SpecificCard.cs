using MelleVel.Localization;
using MelleVel.Settings.Elements.Cards.Base;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Zenject;
using MelleVel.Extensions;
using MelleVel.Settings.Elements.Cards;
using UnityEngine.Analytics;

namespace MelleVel.Scenes.Game.Menu
{
    /// <summary>
    /// Links a card setting and its prefab to the pool that owns the card view created from it.
    /// </summary>
    public class SpecificCard
    {
        /// <summary>
        /// The numeric values leave gaps of ten, so new orders can be slotted between existing
        /// ones.
        /// </summary>
        public enum Orders
        {
            Coins   = 10,
            Cash    = 20,
            GoldBars= 30,
            Gems    = 40,
            IAP     = 50
        }
        
        public                 Orders                Order;
        public                 BaseCardSetting       CardSetting;
        public                 CardComponent         Preset;
        public                 PoolableCardList<CardComponent> Pooler;
        protected              CardComponent         GeneratedCard;

        public void SetGeneratedCard(CardComponent GeneratedCard)
        {
            this.GeneratedCard = GeneratedCard;
        }
        
        /// <summary>
        /// Hands the view back to its pool; the pool ignores null or views it does not track as
        /// active.
        /// </summary>
        public void ReleaseGeneratedCard()
        {
            Pooler.Put(GeneratedCard);
        }
    }
}
