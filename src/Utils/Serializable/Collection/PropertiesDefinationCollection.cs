using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using MelleVel.Utils.Serializable;

namespace MelleVel.Utils.Serializable.Collection
{
    /// <summary>
    /// A list of property definitions, one entry per described property.
    /// </summary>
    public class PropertiesDefinationCollection : List<PropertyDefination>
    {
    }
}
