/*
 * Shows cards for a given list of rewards, followed by a localized description, but only while the
 * event is active. Cards come from a component pool that is created on first access, and the
 * pooled items are set up inside a batch scope. The description is built the same way as the event
 * description: localization parameters from LocalizeDescriptionString, passed with the rewards to
 * GetEventDescription.
 */
using MelleVel.Assets;
using MelleVel.DestinationEvent;
using MelleVel.DestinationEvent.Popups;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.Settings.Elements.DestinationEvent;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Zenject;
namespace MelleVel.Scenes.Game.Popups.DestinationEvent
{
    public class EventEarnedRewardComponent : BaseDestinationEventPopup
    {

        public Transform EarnedRewardCardsRoot;

        public DestinationEventRewardCard EarnedRewardCardPreset;

        public TextMeshProUGUI DescriptionText;

        public string LocalizeDescriptionString;


        protected DestinationEventManager DestinationEventManager;

        protected ComponentPooler mCardsPooler { get; set; }

        protected DiContainer DiContainer;

        protected LocationManager LocationManager;


        public ComponentPooler CardsPooler
        {
            get
            {
                // Created lazily under EarnedRewardCardsRoot from the preset, so the injected
                // DiContainer must be set before the first access.
                if (mCardsPooler == null)
                {
                    mCardsPooler = ComponentPooler.Create<DestinationEventRewardCard>(DiContainer, EarnedRewardCardsRoot, EarnedRewardCardPreset, 1);
                }
                return mCardsPooler;
            }
        }

        public void ShowUnseenRewardedStrains(List<DestinationEventReward> Strains)
        {
            // When the event is inactive, no cards are created and the description is left
            // unchanged.
            if (EventSetting.IsActive)
            {
                // The using block disposes the batch scope once every card has been requested.
                using (CardsPooler.Batch())
                {
                    for (int i = 0; i < Strains.Count; i++)
                    {
                        // Each pooled card is set up with its reward and false.
                        CardsPooler.CreateObject<DestinationEventRewardCard, DestinationEventReward>(delegate (DestinationEventRewardCard Item, DestinationEventReward Reward)
                        {
                            Item.Setup(Reward, false);
                        }, Strains[i]);
                    }
                }
                LocalizedTextParameters description = (LocalizedTextParameters)LocalizeDescriptionString;
                DestinationEventManager.GetEventDescription(description, Strains);
                LocalizedTextExtension.SetLocalText(DescriptionText, description);
            }
        }

        [Inject]
        public void Construct(DestinationEventManager destinationEventManager, DiContainer diContainer, LocationManager locationManager)
        {
            DestinationEventManager = destinationEventManager;
            DiContainer = diContainer;
            LocationManager = locationManager;
        }
    }

}
