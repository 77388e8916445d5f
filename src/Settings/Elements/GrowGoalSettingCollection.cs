/*
 * A BaseListCollection of grow goal settings, with a lookup by goal id.
 */
using MelleVel.Collections;
using MelleVel.Utils.Attributes;

namespace MelleVel.Settings.Elements {
    [ListDefination("GrowGoalSettingCollection", typeof(GrowGoalSetting))]
    public class GrowGoalSettingCollection : BaseListCollection<GrowGoalSetting> {
        public GrowGoalSetting FindById(string id) {
            // Compares ids with ordinal, case-sensitive string equality.
            return Find(s => s.Id == id);
        }
    }
}
