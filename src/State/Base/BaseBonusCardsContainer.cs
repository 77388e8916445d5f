/*
 * Tracks which bonus cards a container has applied, in six saved key lists split by currency
 * (money, seed, metacurrency) and by whether the card's booster is permanent. ApplyCard applies
 * the booster through the base class and records the card's key only when that succeeds.
 * IsCardSupported checks the same lists to refuse a card already held. GetRelevantCardList is the
 * one mapping from a card to its list, shared by adding and lookup.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using MelleVel.GameTime;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Cards;
using UniRx;
using UnityEngine;
using MelleVel.Settings.Elements.Cards.Base;

namespace MelleVel.State.Base
{
    public abstract class BaseBonusCardsContainer : BaseBonusContainer
    {
        /// <summary>
        /// Saved data uses the JSON names, so "moneyCards" and "seedCards" back the coin and cash
        /// lists. Each list is created empty on first access when the save lacks it.
        /// </summary>
        [JsonProperty("moneyCards")]
        protected List<string> mCoinCards { get; set; }
        [JsonIgnore]
        protected List<string> CoinCards
        {
            get
            {
                if (mCoinCards == null)
                {
                    mCoinCards = new List<string>();
                }
                return mCoinCards;
            }
        }

        [JsonProperty("permanentCoinsCards")]
        protected List<string> mPermanentCoinCards { get; set; }
        [JsonIgnore]
        protected List<string> PermanentCoinCards
        {
            get
            {
                if (mPermanentCoinCards == null)
                {
                    mPermanentCoinCards = new List<string>();
                }
                return mPermanentCoinCards;
            }
        }

        [JsonProperty("seedCards")]
        protected List<string> mCashCards { get; set; }
        [JsonIgnore]
        protected List<string> CashCards
        {
            get
            {
                if (mCashCards == null)
                {
                    mCashCards = new List<string>();
                }
                return mCashCards;
            }
        }

        [JsonProperty("permanentCashCards")]
        protected List<string> mPermanentCashCards { get; set; }
        [JsonIgnore]
        protected List<string> PermanentCashCards
        {
            get
            {
                if (mPermanentCashCards == null)
                {
                    mPermanentCashCards = new List<string>();
                }
                return mPermanentCashCards;
            }
        }

        [JsonProperty("goldBarCards")]
        protected List<string> mGoldBarCards { get; set; }
        [JsonIgnore]
        protected List<string> GoldBarCards
        {
            get
            {
                if (mGoldBarCards == null)
                {
                    mGoldBarCards = new List<string>();
                }
                return mGoldBarCards;
            }
        }

        [JsonProperty("permanentGoldBarCards")]
        protected List<string> mPermanentGoldBarCards { get; set; }
        [JsonIgnore]
        protected List<string> PermanentGoldBarCards
        {
            get
            {
                if (mPermanentGoldBarCards == null)
                {
                    mPermanentGoldBarCards = new List<string>();
                }
                return mPermanentGoldBarCards;
            }
        }

        public virtual bool IsCardSupported(BaseCardSetting CardSetting)
        {
            // A card is refused when it is null, when the base class rejects its booster, or when
            // its key is already recorded in the matching list.
            return CardSetting != null && IsBoostSupported(CardSetting.Booster) && !HasCard(CardSetting);
        }

        public virtual bool ApplyCard(BaseCardSetting CardSetting)
        {
            // The key is recorded only after the booster applies, so a failed apply leaves the
            // lists unchanged and the card can be tried again.
            bool HasApplied = ApplyBooster(CardSetting.Booster);

            if (HasApplied)
            {
                AddCard(CardSetting);
                return true;
            }

            return false;
        }

        protected List<string> GetRelevantCardList(BaseCardSetting CardSetting)
        {
            List<string> CardList = null;
            // Example: a Seed card with a permanent booster maps to PermanentCashCards. Any
            // currency type other than these three gives null, so such a card is neither recorded
            // nor found.
            switch (CardSetting.CurrencyType)
            {
                case CurrencyTypes.Money:
                    CardList = CardSetting.Booster.IsPermanent ? PermanentCoinCards : CoinCards;
                    break;
                case CurrencyTypes.Seed:
                    CardList = CardSetting.Booster.IsPermanent ? PermanentCashCards : CashCards;
                    break;
                case CurrencyTypes.Metacurrency:
                    CardList = CardSetting.Booster.IsPermanent ? PermanentGoldBarCards : GoldBarCards;
                    break;
            }
            return CardList;
        }

        protected void AddCard(BaseCardSetting CardSetting)
        {
            // Empty keys are never recorded, and HasCard treats them as not held, so such cards
            // always pass the duplicate check.
            if (string.IsNullOrEmpty(CardSetting.Key))
            {
                return;
            }

            List<string> CardList = GetRelevantCardList(CardSetting);

            if (CardList != null)
            {
                // Add does not check for duplicates; IsCardSupported is what rejects a key already
                // present.
                CardList.Add(CardSetting.Key);
            }
        }

        protected bool HasCard(BaseCardSetting CardSetting)
        {
            if (string.IsNullOrEmpty(CardSetting.Key))
            {
                return false;
            }

            List<string> CardList = GetRelevantCardList(CardSetting);

            if (CardList != null)
            {
                return CardList.Contains(CardSetting.Key);
            }

            return false;
        }

        public override void Clear()
        {
            // Only the three non-permanent lists are emptied; permanent card keys remain after
            // Clear.
            base.Clear();
            CoinCards.Clear();
            CashCards.Clear();
            GoldBarCards.Clear();
        }
    }
}
