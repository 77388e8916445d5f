/*
 * JSON-mapped names and passwords for an Android signing keystore and its alias.
 */
using System;
using Newtonsoft.Json;

namespace MelleVel.Build.Serializable
{
	public class AndroidKeystoreSettings
	{
        [JsonProperty("keyName")]
        public string KeyName;

        [JsonProperty("keyPass")]
        public string KeyPass;

        [JsonProperty("aliasName")]
        public string AliasName;

        [JsonProperty("aliasPass")]
        public string AliasPass;
	}
}
