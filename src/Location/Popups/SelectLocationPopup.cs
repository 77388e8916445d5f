/*
 * Fills the location selection popup with one card per boulder and per destination event, and
 * rebuilds the list whenever the game settings change while the popup is enabled. Construct
 * receives the managers through injection. The two poolers are created on first use, and both
 * parent their cards under ListContainer, built from the preset cards. Each settings push sweeps
 * both pools and recreates boulder cards first, then collectible, active and upcoming event cards,
 * so the list follows that sequence. Event cards are created only after the time manager has
 * synced with the server once.
 */
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Boulder;
using MelleVel.Boulder.Setting;
using MelleVel.DestinationEvent;
using MelleVel.Location.Popups.SelectLocationElements;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Settings;
using MelleVel.Settings.Elements.DestinationEvent;
using MelleVel.Sound;
using MelleVel.State;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.Location.Popups
{
    public class SelectLocationPopup : BasePopup
    {
        public EventLocationCard PresetEventCard;
        public BoulderLocationCard PresetBoulderCard;
        public Transform ListContainer;

        /// <summary>
        /// Backing fields for the lazy pooler properties; read the properties instead, which build
        /// the poolers on first access.
        /// </summary>
        protected ComponentPooler mEventsCardsPooler;
        protected ComponentPooler mBoulderCardsPooler;

        protected DestinationEventManager DestinationEventManager;
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected BoulderManager BoulderManager;
        protected DiContainer DiContainer;

        public ComponentPooler EventsCardsPooler
        {
            get
            {
                // DiContainer is passed to the pooler, so the first access must come after
                // Construct has run.
                if (mEventsCardsPooler == null)
                    mEventsCardsPooler =
                        ComponentPooler.Create<EventLocationCard>(DiContainer, ListContainer, PresetEventCard, 1);

                return mEventsCardsPooler;
            }
        }

        public ComponentPooler BoulderCardsPooler
        {
            get
            {
                if (mBoulderCardsPooler == null)
                    mBoulderCardsPooler =
                        ComponentPooler.Create<BoulderLocationCard>(DiContainer, ListContainer, PresetBoulderCard, 1);

                return mBoulderCardsPooler;
            }
        }

        public override InventoryFlag HasInventory => InventoryFlag.All;
        public override GrowLocationState InventoryState => PlayerStateManager.State;

        [Inject]
        public void Construct(DestinationEventManager destinationEventManager,
            GameSettingsManager gameSettingsManager,
            PlayerStateManager playerStateManager,
            BoulderManager boulderManager,
            DiContainer diContainer)
        {
            DestinationEventManager = destinationEventManager;
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            BoulderManager = boulderManager;
            DiContainer = diContainer;
        }

        public void OnEnable()
        {
            // The subscription ends when the popup is disabled. The reactive settings are expected
            // to push their current value straight away, so the list gets filled when the popup is
            // enabled.
            GameSettingsManager.SettingsReactive.TakeUntilDisable(gameObject).Subscribe(OnSettingsChanged).AddTo(this);
        }

        protected void OnSettingsChanged(GameSettings Settings)
        {
            // Both pools are swept before any card is made, so a repeated settings push does not
            // add to the previous list.
            EventsCardsPooler.Sweep();
            BoulderCardsPooler.Sweep();

            BoulderManager.BoulderSettings.ForEach(CreateBoulderCard);
            // An event that appears in more than one of these three lists gets one card per list.
            DestinationEventManager.CollectibleEventsSettings.ForEach(CreateEventCard);
            DestinationEventManager.ActiveEventsSetting.ForEach(CreateEventCard);
            DestinationEventManager.UpcomingEventsSetting.ForEach(CreateEventCard);
        }

        protected void CreateEventCard(DestinationEventSetting EventSetting)
        {
            // Without a first server sync, no event card is created, and the list is only rebuilt
            // on the next settings push or the next re-enable.
            if (MelleVel.GameTime.TimeManager.HasSyncedWithServerOnce)
                EventsCardsPooler.CreateObject<EventLocationCard>((EventLocationCard Item) => { Item.Setup(EventSetting); });
        }

        protected void CreateBoulderCard(BoulderSetting BoulderSetting)
        {
            // Setup runs inside the pooler's callback on the card that the pooler returns.
            BoulderCardsPooler.CreateObject<BoulderLocationCard>((BoulderLocationCard Item) => { Item.Setup(BoulderSetting); });
        }
    }
}
