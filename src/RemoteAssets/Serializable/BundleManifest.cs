/*
 * Describes one asset bundle as read from JSON: its name, hash string and auto-load flag, plus
 * runtime-only fields for the loaded bundle. BundleHash128 reparses the string on every read.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace MelleVel.RemoteAssets.Serializable
{
    public class BundleManifest
    {
        [JsonProperty("bundleName")]
        public string   BundleName { get; set; }
        
        [JsonProperty("hash")]
        public string   BundleHash { get; set; }
        
        [JsonProperty("autoLoad")]
        public bool     AutoLoad { get; set; }
        
        
        [JsonIgnore]
        public Hash128 BundleHash128 => Hash128.Parse( BundleHash );
        
        [JsonIgnore]
        public bool Loaded { get; private set; }
        
        [JsonIgnore]
        public AssetBundle AssetBundle { get; private set; }

        /// <summary>
        /// Marks the entry as loaded even when the bundle passed in is null.
        /// </summary>
        public void SetAssetBundle( AssetBundle assetBundle )
        {
            Loaded = true;
            AssetBundle = assetBundle;
        }
    }
}
