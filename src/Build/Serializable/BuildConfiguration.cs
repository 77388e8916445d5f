/*
 * Build metadata read from JSON. The URL properties are computed rather than serialized. Config
 * and asset bundle addresses both derive from a base address built with BuildID. The bundle
 * manifest sits under Bundles beneath the asset bundle address.
 */
using System;
using Newtonsoft.Json;

namespace MelleVel.Build.Serializable
{
	public class BuildConfiguration
	{
		[JsonProperty("buildID")]
		public string BuildID;

		[JsonProperty("buildName")]
		public string BuildName;

		[JsonProperty("buildNumber")]
		public string BuildNumber;

		[JsonProperty("buildDateTime")]
		public DateTime BuildDateTime;

		[JsonProperty("externalAssetBundles")]
		public bool ExternalAssetBundles;
		
		[JsonIgnore] public string BuildURL { get { return string.Format("https://cdn.builds.example/{0}", BuildID) ; } }
		[JsonIgnore] public string ConfigURL { get { return BuildURL + "/Config.json" ; } }
		[JsonIgnore] public string ManifestURL { get { return AssetBundleURL + "/Bundles/Manifest.json" ; } }
		[JsonIgnore] public string AssetBundleURL { get { return BuildURL; } }
	}
}
