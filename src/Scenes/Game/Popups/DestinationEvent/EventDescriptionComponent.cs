/*
 * Fills a description text when the element is enabled. It collects the event's Business-type
 * rewards and passes them, together with localization parameters built from
 * LocalizeDescriptionString, to the event manager's GetEventDescription. It then applies the same
 * parameters object to the text.
 */
using MelleVel.DestinationEvent;
using MelleVel.DestinationEvent.Elements;
using MelleVel.Localization;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.DestinationEvent;
using System.Linq;
using TMPro;
using UnityEngine;
using Zenject;
namespace MelleVel.Scenes.Game.Popups.DestinationEvent
{
    public class EventDescriptionComponent : BaseDestinationEventElement
    {

        public TextMeshProUGUI DescriptionText;

        public string LocalizeDescriptionString;

        protected DestinationEventManager DestinationEventManager;


        public void OnEnable()
        {
            // Only rewards of type Business go into the description; others are ignored.
            var strains = this.EventSetting.Rewards.Where(x => x.RewardType == RewardType.Business).ToList();
            LocalizedTextParameters description = (LocalizedTextParameters)LocalizeDescriptionString;
            // The parameters object is handed to GetEventDescription and then applied to the text;
            // the call's return value is not used.
            DestinationEventManager.GetEventDescription(description, strains);
            LocalizedTextExtension.SetLocalText(DescriptionText, description);
        }


        [Inject]
        public void Construct(DestinationEventManager destinationEventManager)
        {
            DestinationEventManager = destinationEventManager;
        }

    }

}
