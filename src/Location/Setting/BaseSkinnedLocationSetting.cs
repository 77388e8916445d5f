/*
 * Base for location settings that are read from JSON and carry a skin. Only the location and skin
 * IDs come from JSON, while the managers are injected and ignored by serialization. SkinBundle
 * looks up the skin through LocationManager on every read, so injection must happen before it is
 * used.
 */
using System;
using Newtonsoft.Json;
using MelleVel.Location.Popups.SelectLocationElements;
using MelleVel.RemoteAssets;
using MelleVel.Scenes.Game.Elements;
using Zenject;

namespace MelleVel.Location.Setting
{
    public abstract class BaseSkinnedLocationSetting<TSkin> : IVisitableSetting where TSkin : GameSkin
    {
        [NonSerialized, JsonIgnore, Inject] protected LocationManager LocationManager;
        [NonSerialized, JsonIgnore, Inject] protected RemoteAssetsManager RemoteAssetsManager;

        [JsonProperty("locationID")] public string LocationID { get; set; }
        [JsonProperty("skin")] public string SkinPrefabID { get; set; }

        [JsonIgnore] public LocationBundle<TSkin> SkinBundle =>
            LocationManager.LocationBundlesManager.GetSkin<TSkin>(this);

        [JsonIgnore] public abstract int AssetBundlePriorty { get; }

        public abstract string ID { get; }
    }
}
