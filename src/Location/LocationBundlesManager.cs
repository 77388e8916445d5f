/*
 * Creates location bundles on demand and queues remote downloads of skin prefabs for destination
 * events and boulders. GetSkin keeps one LocationBundle per SkinPrefabID in GameSkins, so repeated
 * requests for an ID return the same instance. DownloadAssetBundles filters events through
 * FilterDownloadableEvents and orders them. For each event it queues the business reward and
 * reminder prefabs, then the event's own skin through LoadPrefab, and finally every boulder skin
 * not marked ComingSoon. LoadPrefab writes each download result into the setting's SkinBundle
 * reactive values before passing it to the optional callbacks.
 */
using MelleVel.Boulder;
using MelleVel.Boulder.Setting;
using MelleVel.DestinationEvent;
using MelleVel.Dependency;
using MelleVel.Extensions;
using MelleVel.Location.Setting;
using MelleVel.RemoteAssets;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.DestinationEvent;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

namespace MelleVel.Location
{
    public class LocationBundlesManager
    {
        protected RemoteAssetsManager RemoteAssetsManager;
        protected GameSettingsManager GameSettingsManager;
        protected DependencyManager DependencyManager;
        /// <summary>
        /// Keyed by SkinPrefabID and stored as ILocationBundle; an ID must always be requested with
        /// the same TSkin, because the 'as' cast in GetSkin yields null for a bundle built with
        /// another type.
        /// </summary>
        protected Dictionary<string, ILocationBundle> GameSkins
            = new Dictionary<string, ILocationBundle>();
        [Inject]
        public void Construct(RemoteAssetsManager remoteAssetsManager,
            GameSettingsManager gameSettingsManager, DependencyManager DependencyManager)
        {
            this.RemoteAssetsManager = remoteAssetsManager;
            this.GameSettingsManager = gameSettingsManager;
            this.DependencyManager = DependencyManager;
        }
        public LocationBundle<TSkin> GetSkin<TSkin>(BaseSkinnedLocationSetting<TSkin> Setting)
            where TSkin : GameSkin
        {
            // The bundle is created and set up with the ID only on the first request; later calls
            // return the cached entry.
            if (!GameSkins.ContainsKey(Setting.SkinPrefabID))
                GameSkins[Setting.SkinPrefabID] = DependencyManager.Create<LocationBundle<TSkin>>(e =>
                    e.Setup(Setting.SkinPrefabID));
            return GameSkins[Setting.SkinPrefabID] as LocationBundle<TSkin>;
        }
        public void DownloadAssetBundles()
        {
            //sort events so that we download collectable ones first
            var events = FilterDownloadableEvents(GameSettingsManager.Setting.DestinationEvents)
                .OrderByDescending(x => x.IsCollectible ? 20 : x.IsActive ? 10 : 0).ToList();

            foreach (var eventSetting in events)
            {
                // A lazy query of Business reward values, which is enumerated again for each
                // Contains check below.
                IEnumerable<string> RewardStrains = eventSetting.RawRewards
                .Where(x => x.RewardType == RewardType.Business)
                    .Select(x => x.RewardValue);
                // If business strain is among the rewards
                // we download the business under it, else we download none
                List<string> BusinessSkins = GameSettingsManager.Setting.LocationSettings
                    .SelectMany(x => x.Value.Businesses
                        .Where(b => RewardStrains.Contains(b.Key))
                        .Select(b => b.RemotePrefabContainer))
                    .ToList();

                // The reminder skin ID joins the business prefabs, so it is requested through the
                // same fixed-priority call.
                if (eventSetting.HasEventReminderSkin)
                {
                    BusinessSkins.Add(eventSetting.EventReminderSkin);
                }

                BusinessSkins.ForEach(SkinID =>
                {
                    // The second argument is 30, where the event's own load passes
                    // AssetBundlePriorty; the callbacks are empty and null is passed last, so
                    // these results are not observed here.
                    RemoteAssetsManager.LoadPrefab(SkinID,
                        30, a => { }, (a, b, c) => { }, a => { }, null);
                });

                // Only the event's own skin goes through LoadPrefab, so only it updates the
                // event's SkinBundle state.
                LoadPrefab<MelleVel.Settings.Elements.DestinationEvent.DestinationEventSetting, DestinationEventSkin>(eventSetting);
            }

            foreach (var BoulderSetting in GameSettingsManager.Setting.BoulderSettings)
            {
                // Boulders flagged ComingSoon get no download.
                if (BoulderSetting.ComingSoon)
                    continue;
                LoadPrefab<MelleVel.Boulder.Setting.BoulderSetting, BoulderSkin>(BoulderSetting);
            }
        }
        protected IEnumerable<MelleVel.Settings.Elements.DestinationEvent.DestinationEventSetting> FilterDownloadableEvents(IEnumerable<MelleVel.Settings.Elements.DestinationEvent.DestinationEventSetting> EventSettings)
        {
            // Only the first upcoming event in input order is yielded; later upcoming events are
            // skipped.
            bool HadUpcomingEvent = false;
            foreach (var EventSetting in EventSettings)
            {
                if (EventSetting.IsActive || EventSetting.IsCollectible)
                {
                    yield return EventSetting;
                }

                // This check is independent of the one above, so an event that is both upcoming
                // and active or collectible is yielded twice.
                if (HadUpcomingEvent == false && EventSetting.IsUpcoming)
                {
                    HadUpcomingEvent = true;
                    yield return EventSetting;
                }
            }

            yield break;
        }
        public void LoadPrefab<TParentType, TSkin>(
            TParentType Setting,
            Action<TParentType, TSkin> DownloadComplete = null,
            Action<string, ErrorCode, string> DownloadFailed = null,
            Action<TParentType, float> DownloadProgress = null,
            Action<AssetBundleState> DownloadPending = null)
            where TParentType : BaseSkinnedLocationSetting<TSkin>
            where TSkin : GameSkin
        {
            // The three lambdas update Setting.SkinBundle first and then forward to the caller's
            // callbacks, which default to null and are called through Trigger.
            RemoteAssetsManager.LoadPrefab<TSkin>(Setting.SkinPrefabID,
                Setting.AssetBundlePriorty, Skin =>
                {
                    // An already assigned skin is kept, but progress and the downloaded flag are
                    // still set on a repeat download.
                    if (Setting.SkinBundle.Skin.Value == null)
                    {
                        Setting.SkinBundle.Skin.Value = Skin;
                    }
                    Setting.SkinBundle.DownloadProgress.Value = 1;
                    Setting.SkinBundle.HasDownloaded.Value = true;
                    DownloadComplete.Trigger(Setting, Skin);
                }, (a, b, c) =>
                {
                    DownloadFailed.Trigger(a, b, c);
                }, (Progress) =>
                {
                    // Progress is mirrored into the bundle, so observers of DownloadProgress see
                    // it even when no callback was given.
                    Setting.SkinBundle.DownloadProgress.Value = Progress;
                    DownloadProgress.Trigger(Setting, Progress);
                }, DownloadPending);
        }
    }
}
