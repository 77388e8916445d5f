/*
 * This is the root of the manifest JSON. The "contents" array fills a protected list, and Contents
 * substitutes an empty list whenever the JSON left it null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelleVel.RemoteAssets.Serializable
{
    public class BundleManifestCollection
    {
        [JsonProperty("contents")]
        protected List<BundleManifest>  _Contents { get; set; }
        
        [JsonIgnore]
        public List<BundleManifest>     Contents
        {
            get {
                if ( _Contents == null )
                {
                    _Contents = new List<BundleManifest>();
                }
                return _Contents;
            }
        }
    }
}
