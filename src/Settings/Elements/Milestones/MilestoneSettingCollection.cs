/*
 * Declares a BaseListCollection of MilestoneSetting entries, tagged by a ListDefination attribute
 * naming it.
 */
using MelleVel.Collections;
using MelleVel.Utils.Attributes;

namespace MelleVel.Settings.Elements.Milestones
{
    [ListDefination("MilestoneSettingCollection", typeof(MilestoneSetting))]
    public class MilestoneSettingCollection : BaseListCollection<MilestoneSetting>
    {
    }
}
