/*
 * Defines list and dictionary property descriptions; the dictionary form extends the list form
 * with the key type name.
 */
using System;
using Newtonsoft.Json;

namespace MelleVel.Utils.Serializable
{
    public class DictionaryPropertyDefination:ListPropertyDefination
    {
        
        [JsonProperty("keyType")]
        public string KeyType {get;set;}
    }

    public class ListPropertyDefination : PropertyDefination
    {
        /// <summary>
        /// Holds one definition collection per concrete candidate element type.
        /// </summary>
        [JsonProperty("valueTypes")]
        public Collection.PropertiesDefinationCollection [] ValueTypes {get;set;}
    }
}
