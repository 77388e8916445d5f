/*
 * Declares a BaseListCollection of ExperienceSetting entries, tagged by a ListDefination attribute
 * naming it.
 */
using MelleVel.Collections;
using MelleVel.Utils.Attributes;

namespace MelleVel.Settings.Elements
{
    [ListDefination("ExperienceSettingCollection", typeof(ExperienceSetting))]
    public class ExperienceSettingCollection : BaseListCollection<ExperienceSetting>
    {
    }
}
