/*
 * Extends the rewarded-ad adapter with an offer wall. The wall is available only when the adapter
 * is initialized, the player is in season 1 or later or uses enough plots per the settings, and
 * the provider reports it ready. Subclasses pass earned credits to listeners through
 * TriggerCompleteOfferCallBack.
 */
using System;

namespace MelleVel.Monetization
{
    public abstract class BaseMonetizationOfferAdapter : BaseMonetizationAdapter
    {
        public abstract bool OfferWallAvailableInternal { get; }
        public abstract void ShowOfferWallInternal();

        public event Action<int> CompleteOfferCallBack;

        public bool OfferWallAvailable =>
            (IsInitialized && (PlayerStateManager.State.Season >= 1 ||
                               PlayerStateManager.State.PlotsInUseCount >= GameSettingsManager.Setting.Defaults.PlotsInUseForOfferWall))
            && OfferWallAvailableInternal;

        public void ShowOfferWall()
        {
            ShowOfferWallInternal();
            AnalyticsManager.SendEvent("OfferWallActivated");
        }

        public virtual void TriggerCompleteOfferCallBack(int Credits)
        {
            if (CompleteOfferCallBack != null)
                CompleteOfferCallBack(Credits);
        }

        public override void OnInitializeComplete()
        {
        }
    }
}
