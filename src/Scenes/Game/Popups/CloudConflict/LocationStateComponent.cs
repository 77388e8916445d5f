/*
 * Base for rows that show a skinned location's caption and travel icon. Setup shows a loader until
 * the setting's skin bundle emits a non-null skin, then swaps in that skin's travel icon. It also
 * requests the location prefab through the bundles manager; when the load is pending, the request
 * is marked as allowed to override, and the bundle load queue is refreshed. The three managers are
 * field-injected and excluded from serialization.
 */
using System;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Location;
using MelleVel.Location.Setting;
using MelleVel.RemoteAssets;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Settings;
using Newtonsoft.Json;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.CloudConflict
{
    public class LocationStateComponent : MonoBehaviour
    {
        public Image ImageLoader;
        public Image ImageIcon;
        public TextMeshProUGUI TextCaption;

        [NonSerialized]
        [JsonIgnore]
        [Inject]
        protected RemoteAssetsManager RemoteAssetsManager;

        [NonSerialized]
        [JsonIgnore]
        [Inject]
        protected GameSettingsManager GameSettingsManager;

        [NonSerialized]
        [JsonIgnore]
        [Inject]
        protected LocationManager LocationManager;

        protected bool Setup<TSkin>(string Caption, BaseSkinnedLocationSetting<TSkin> Setting)
            where TSkin : GameSkin
        {
            TextCaption.SetLocalText(Caption);

            // The loader stays visible and the icon hidden until a skin arrives through the
            // subscription below.
            ImageLoader.SetActiveOptimized(true);
            ImageIcon.SetActiveOptimized(false);

            // Null skins are filtered out so the loader stays up until a real skin exists;
            // AddTo(this) ends the subscription when this component is destroyed.
            Setting.SkinBundle.Skin
                .Where(Skin => Skin != null)
                .Subscribe((Skin) =>
                {
                    this.ImageIcon.sprite = Skin.DestinationTravelIcon;
                    ImageLoader.SetActiveOptimized(false);
                    ImageIcon.SetActiveOptimized(true);
                }).AddTo(this);

            LocationManager.LocationBundlesManager
                .LoadPrefab<BaseSkinnedLocationSetting<TSkin>, TSkin>(Setting,
                    null, null, null, (PendingState) =>
                    {
                        // Flags the pending bundle load and refreshes the queue so the bundles
                        // manager reconsiders it.
                        PendingState.HasOverrideAllowed = true;
                        RemoteAssetsManager.BundlesLoadManager.RefreshQueue();
                    });
            // Always true here; subclasses return false before calling this for entries they can't
            // show.
            return true;
        }
    }
}
