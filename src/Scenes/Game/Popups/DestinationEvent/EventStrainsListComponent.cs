/*
 * Fills a popup list with one reward card for each business-type reward of the current destination
 * event. Each card is a clone of a hidden preset, placed under the cards root. The list is built
 * once per component, on an enable where the event is already active.
 */
using UnityEngine;
using System.Linq;
using MelleVel.DestinationEvent;
using MelleVel.DestinationEvent.Elements;
using Zenject;
using UnityEngine.UI;
using MelleVel.Facebook;
using MelleVel.GameTime;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;

#pragma warning disable 0108

namespace MelleVel.Scenes.Game.Popups.DestinationEvent
{
    public class EventStrainsListComponent : BaseDestinationEventPopupElement
    {
        public Transform RewardCardsRoot;
        public DestinationEventRewardCard RewardCardPreset;

        protected bool Setup;

        [Inject]
        protected DiContainer DiContainer;

        public void OnEnable()
        {
            if (Setup)
                return;

            // The preset is hidden on every unfinished enable, so the template never appears as a
            // card alongside its clones.
            RewardCardPreset.gameObject.SetActive(false);

            // Setup is marked done only once the event is active, so an event that becomes active
            // later gets its cards on a re-enable.
            if (!EventSetting.IsActive)
                return;

            Setup = true;

            var DestinationEventStrainRewards = EventSetting.Rewards.Where(x => x.RewardType == RewardType.Business).ToList();
            for (int i = 0; i < DestinationEventStrainRewards.Count; i++)
            {
                var Reward = DestinationEventStrainRewards[i];
                // Instantiating through the Zenject container injects the clone's dependencies,
                // which a plain Instantiate would skip.
                GameObject CardObject = DiContainer.InstantiatePrefab(RewardCardPreset.gameObject, RewardCardsRoot);
                DestinationEventRewardCard Card = CardObject.GetComponent<DestinationEventRewardCard>();
                // Cards are added and never removed, which is why the Setup flag must stop a
                // second pass from duplicating them.
                Card.Setup(Reward, false);
                Card.gameObject.SetActive(true);
            }
        }
    }
}
