/*
 * A list of CrateSetting entries, tagged with a ListDefination attribute that names it and its
 * element type. It adds lookups by crate ID and by skin type.
 */
using Newtonsoft.Json;

using MelleVel.Utils.Attributes;
using MelleVel.Collections;
using MelleVel.Settings.Elements.Crates;

using UnityEngine;

namespace MelleVel.Settings.Elements
{
    [ListDefination( "CrateSettingCollection", typeof(CrateSetting) )]
    public class CrateSettingCollection : BaseListCollection<CrateSetting>
    {
        public CrateSettingCollection()
        {
        }

        #region Convenient Finds

        public CrateSetting FindById( string id ) {
            return this.Find(
                s => s.Id == id
            );
        }

        /// <summary>
        /// Matches on skin type alone, so when several crates share a skin, only the one the
        /// collection's Find picks is returned.
        /// </summary>
        public CrateSetting FindByType( CrateSkinType crateType ) {
            return this.Find(
                delegate(CrateSetting c)
                {
                    return c.CrateSkinType == crateType;
                }
            );
        }
        #endregion
    }
    
}
