/*
 * Adds nothing to PopulatingConverter beyond fixing its type to CrateSetting.
 */
using MelleVel.Settings.Elements.Crates;

namespace MelleVel.Settings.Elements.Serialization
{
	public class CrateSettingConverter : PopulatingConverter<CrateSetting>
	{
	}
}
