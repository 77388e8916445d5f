/*
 * Prefixes a resolvable localization key with the player's current location ID, once per instance.
 */
using MelleVel.Localization;


namespace MelleVel.Location.Popups
{
	public class LocationBasedLocalizedText : LocalizedText
	{
		protected bool	PerformLocationChanges;
		
		protected override LocalizedTextParameters GetDefaultText(LocalizedTextParameters Parameter)
		{
			if ( !PerformLocationChanges)
			{
				LocalizationManager.LocalizeStringStatus Status = LocalizationManager.Resolvable(Parameter.Text);
				if (Status.Resolvable)
				{
					// Strips the leading "[#" and trailing "]". Example: "[#Popups.Title]" at
					// location "Default" becomes "[#Default.Popups.Title]".
					string Key				= Parameter.Text.Substring(2, Parameter.Text.Length - 3);
					string CurrentLocation	= State.PlayerStateManager.Instance.CurrentLocationID;

					Parameter.SetText("[#" + CurrentLocation + "." + Key + "]");

					PerformLocationChanges	= true;
				}
			}
			
			return Parameter;
		}
	}
}
