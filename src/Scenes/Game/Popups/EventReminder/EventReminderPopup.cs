/*
 * Shows an event reminder popup whose content is a skin prefab named by the event setting. Show
 * loads or reuses the skin component, and only then opens the popup through the base Show.
 * Components are cached per skin ID. When the skin is cached, every cached component is toggled so
 * that only the matching one is active and set up. Otherwise the prefab is fetched remotely,
 * instantiated under the container and stored, and the load runs again. That second run takes the
 * cached path and fires the callback.
 */
using System;
using System.Collections.Generic;
using MelleVel.Base;
using MelleVel.DestinationEvent;
using MelleVel.EventReminder;
using MelleVel.Extensions;
using MelleVel.RemoteAssets;
using MelleVel.Settings.Elements.DestinationEvent;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.EventReminder
{
    public class EventReminderPopup : BasePopup
    {
        public Transform ContainerComponent;

        /// <summary>
        /// Keyed by skin ID; this class adds entries but never removes them.
        /// </summary>
        protected Dictionary<string, EventReminderComponent> EventReminderComponents = new Dictionary<string, EventReminderComponent>();

        protected DestinationEventManager DestinationEventManager;
        protected RemoteAssetsManager RemoteAssetsManager;
        protected DiContainer DiContainer;

        public override GameInterfaceType? FixedLeftInterfaceType => GameInterfaceType.Gameplay;

        public void Show(DestinationEventSetting EventSetting)
        {
            LoadEventReminderComponent(EventSetting, () =>
            {
                Show(false);
            });
        }

        protected void LoadEventReminderComponent(DestinationEventSetting EventSetting, Action CallBack)
        {
            // Without a reminder skin the callback never runs, so the popup is not shown at all.
            if (!EventSetting.HasEventReminderSkin)
                return;
                
            var ActivatedAny = false;
            var SkinID = EventSetting.EventReminderSkin;
            if (EventReminderComponents.ContainsKey(SkinID))
            {
                // Example: with skins "A" and "B" cached and "B" requested, "A" is deactivated,
                // while "B" is activated and set up with the current event.
                EventReminderComponents.ForEach((Key, Item) =>
                {
                    var Active = SkinID == Key;

                    Item.SetActiveOptimized(Active);

                    if (Active)
                    {
                        Item.Setup(EventSetting);
                        ActivatedAny = true;
                    }
                });
            }
            else
            {
                // The failure handler does nothing, so a failed download leaves the popup unshown.
                RemoteAssetsManager.LoadPrefab<RemoteEventReminder>(SkinID, 40, RemoteEventReminder => { CreateEventReminderComponent(EventSetting, RemoteEventReminder, CallBack); }, (p1, p2, p3) => { });
            }

            // The callback fires only from the cached path; the remote path reaches it through the
            // second call in CreateEventReminderComponent.
            if (ActivatedAny)
            {
                CallBack?.Trigger();
            }
        }

        protected void CreateEventReminderComponent(DestinationEventSetting EventSetting, RemoteEventReminder RemoteEventReminder, Action CallBack)
        {
            // If the container is gone, for example destroyed while the download was pending,
            // nothing is created and the popup is not shown.
            if (ContainerComponent == null || ContainerComponent.gameObject == null)
                return;

            var SkinID = EventSetting.EventReminderSkin;
            // The component is stored before the load is re-run, so the second call finds the key
            // instead of starting another download.
            EventReminderComponents[SkinID] = DiContainer.InstantiatePrefabForComponent<EventReminderComponent>(RemoteEventReminder.Content.gameObject, ContainerComponent);
            LoadEventReminderComponent(EventSetting, CallBack);
        }

        public void OnCloseClick()
        {
            ManualHide();
        }

        [Inject]
        public void Construct(DestinationEventManager DestinationEventManager, RemoteAssetsManager RemoteAssetsManager, DiContainer DiContainer)
        {
            this.DestinationEventManager = DestinationEventManager;
            this.RemoteAssetsManager = RemoteAssetsManager;
            this.DiContainer = DiContainer;
        }
    }
}
