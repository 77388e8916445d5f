/*
 * Describes an object-valued property, carrying the definitions of its nested properties
 * serialized as "children".
 */
using System;
using Newtonsoft.Json;

using MelleVel.Utils.Serializable;
using MelleVel.Utils.Serializable.Collection;

namespace MelleVel.Utils.Serializable
{
    public class ClassPropertyDefination : PropertyDefination
    { 
        [JsonProperty("children")]
        public PropertiesDefinationCollection Children = new PropertiesDefinationCollection();
    }
}
