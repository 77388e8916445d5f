/*
 * Adds nothing to PopulatingConverter beyond fixing its type to GrowGoalSetting.
 */
namespace MelleVel.Settings.Elements.Serialization
{
	public class GrowGoalSettingConverter : PopulatingConverter<GrowGoalSetting>
	{
	}
}
