/*
 * A JSON-loaded store entry that offers the crate named by CrateId, with its own ID, title, icon
 * key and gem amount.
 */
using MelleVel.DataTypes;
using Newtonsoft.Json;
using MelleVel.Utils.Attributes;
using MelleVel.Collections;

using UnityEngine;


namespace MelleVel.Settings.Elements.Crates {
    public class CrateStoreItem {
        public CrateStoreItem() {
        }

        [Newtonsoft.Json.JsonProperty("id" )]
        public string Id { get; set; }

        /// <summary>
        /// Holds a CrateSetting Id, which CrateSettingCollection.FindById can resolve.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("crateId" )]
        public string CrateId { get; set; }

        [Newtonsoft.Json.JsonProperty("title" )]
        public string Title { get; set; }

        [Newtonsoft.Json.JsonProperty("icon" )]
        public string Icon { get; set; }

        [Newtonsoft.Json.JsonProperty("gems" )]
        public int Gems { get; set; }
    }

}
