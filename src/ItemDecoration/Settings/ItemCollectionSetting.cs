/*
 * Holds the full set of decoration item settings as a list.
 */
using System.Collections.Generic;

namespace MelleVel.ItemDecoration.Settings
{
    public class ItemCollectionSetting : List<ItemDecorationSetting> { }
}
