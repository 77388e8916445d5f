/*
 * Holds the build and settings ids and loads the built-in copy from the "BuildScheme" resource.
 * That copy is loaded once and kept in a static field.
 */
using MelleVel.Utils;
using System;
using Newtonsoft.Json;

namespace MelleVel.Server.Serializable {
	public class BuildConfiguration {
		[JsonProperty("buildID")]
		public int BuildID;
		[JsonProperty("settingsID")]
		public int SettingsID;

		private static BuildConfiguration BuiltInConfiguration;

		/// <summary>
		/// Loads lazily. If deserialization yields null, the next call tries again.
		/// </summary>
		public static BuildConfiguration GetBuiltinConfiguration() {
			if(BuiltInConfiguration == null) {
				BuiltInConfiguration = ObjectUtil.DeserializeFromResource<BuildConfiguration>("BuildScheme");
			}
			return BuiltInConfiguration;
		}
	}

}
