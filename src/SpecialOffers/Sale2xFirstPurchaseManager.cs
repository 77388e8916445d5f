/*
 * Decides whether a time-limited double-gems sale is running for the player, and grants the bonus
 * when an in-app purchase completes. The sale window comes from default game settings: a start
 * time plus a duration, checked against TimeManager time. The sale stays hidden until player state
 * is loaded and while the tutorial is active. It ends for the player once a recorded purchase
 * falls inside the window. When settings mark the sale as resetting at midnight, the midnight
 * after the last purchase opens it again. Construct must run before any property is read.
 */
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Settings;
using MelleVel.Settings.Elements.Cards.Global;
using MelleVel.State;
using MelleVel.IAP;
using MelleVel.GameTime;
using MelleVel.Persisting.Base;
using Zenject;
using UnityEngine;

namespace MelleVel.SpecialOffers
{
    public class Sale2xFirstPurchaseManager : BasePersistingSubManager
    {
        GameSettingsManager GameSettingsManager;
        PlayerStateManager PlayerStateManager;
        StageManager StageManager;

        public Sale2xFirstPurchaseManager()
        {

        }

        public override int EventExecutionOrder { get { return 12; } }

        public long SaleStartTime { get { return GameSettingsManager.Setting.Defaults.Sale2xFirstPurchaseStartTime; } }
        public long SaleEndTime { get { return SaleStartTime + GameSettingsManager.Setting.Defaults.Sale2xFirstPurchaseDuration; } }
        public long SaleTimeRemaining
        {
            get
            {
                // Returns 0 when inactive. When the sale is active, Time is at most SaleEndTime,
                // so the result is never negative.
                if (!IsSaleActive) return 0;
                return SaleEndTime - Time;
            }
        }

        public bool IsSaleActive
        {
            get
            {
                if(!PlayerStateManager.IsStateLoaded) {
                    return false;
                }
                if (PlayerStateManager.CurrentLocationState.IsTutorialActive)
                {
                    return false;
                }
                // Both ends are inclusive, so at Time equal to SaleEndTime the sale still counts
                // as active.
                bool IsTimeActive = Time >= SaleStartTime && Time <= SaleEndTime;
                if (!IsTimeActive) return false;
                if (HasPurchasedThisOffer) return false;

                return true;
            }
        }

        public bool HasPurchasedThisOffer
        {
            get
            {
                // For midnight-reset sales, a purchase made after the start time stops blocking
                // once the clock passes the following midnight. After that point only purchases
                // from that midnight on count. For example, a purchase at 15:00 on one day no
                // longer counts from 00:00 the next day, so the sale reopens.
                if(IsExtendableSale && PlayerStateManager.State.TimeLast2xPurchase > SaleStartTime)
                {
                    long NewStartTime = NextSaleStartTime;
                    if (Time > NewStartTime)
                    {
                        return PlayerStateManager.State.TimeLast2xPurchase >= NewStartTime && PlayerStateManager.State.TimeLast2xPurchase <= SaleEndTime;
                    }
                }
                return PlayerStateManager.State.TimeLast2xPurchase >= SaleStartTime && PlayerStateManager.State.TimeLast2xPurchase <= SaleEndTime;
            }
        }

        public bool IsExtendableSale { get { return GameSettingsManager.Setting.Defaults.Sale2xResetsAtMidnight; } }

        public long NextSaleStartTime
        {
            get
            {
                if (PlayerStateManager.State.TimeLast2xPurchase > 0)
                {
                    // Cuts the purchase time down to 00:00 of its day and adds one day. A purchase
                    // at 15:00 gives 00:00 of the following day.
                    System.DateTime ToDateTime = TimeManager.EpochToDateTime(PlayerStateManager.State.TimeLast2xPurchase);
                    System.DateTime MidnightEnd = new System.DateTime(ToDateTime.Year, ToDateTime.Month, ToDateTime.Day, 0, 0, 0);
                    MidnightEnd = MidnightEnd.AddDays(1); //Set to midnight the next day
                    long nextUTCMidnight = MidnightEnd.Unix();
                    return nextUTCMidnight;
                }
                
                // With no purchase recorded (0), the configured sale start is used instead.
                return SaleStartTime;
            }
        }

        /// <summary>
        /// True only strictly before the start time; at the start time itself the sale is no longer
        /// upcoming.
        /// </summary>
        public bool IsSaleUpcoming { get { return !(Time >= SaleStartTime); } }

        public void OnIAPPurchased(GlobalIAPCardSetting iapCard)
        {
            if (IsSaleActive)
            {
                // Grants the card's gem count, then stamps the purchase time. The stamp makes
                // HasPurchasedThisOffer true, which closes the sale for this player.
                PlayerStateManager.AddGems(iapCard.Gems, true, true);
                PlayerStateManager.State.TimeLast2xPurchase = Time;
            }
        }

        public long Time { get { return TimeManager.Time; } }

        [Inject]
        public void Construct(PlayerStateManager playerStateManager, StageManager stageManager, GameSettingsManager gameSettingsManager)
        {
            PlayerStateManager = playerStateManager;
            GameSettingsManager = gameSettingsManager;
            StageManager = stageManager;
        }
        GameScene GameScene { get { return (GameScene)StageManager.ActiveScene; } }
    }
}
