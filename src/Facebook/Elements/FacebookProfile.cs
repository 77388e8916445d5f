/*
 * Profile record; ID and Name map to JSON id and name, and Email keeps its own name.
 */
using Newtonsoft.Json;

namespace MelleVel.Facebook.Elements {
    public class FacebookProfile {

		[JsonProperty("id")]
		public string ID {
			get; set;
		}

		[JsonProperty("name")]
		public string Name {
			get; set;
		}

		public string Email {
			get;
			set;
		}
	}
}
