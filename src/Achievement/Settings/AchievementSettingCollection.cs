/*
 * Named list type for a collection of achievement settings.
 */
using System.Collections.Generic;

namespace MelleVel.Achievement.Settings
{
    public class AchievementSettingCollection : List<AchievementSetting>
    {
    }
}
