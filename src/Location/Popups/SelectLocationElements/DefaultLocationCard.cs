/*
 * Default location card: a click returns to the main farm, and availability refreshes whenever the
 * card is enabled.
 */
namespace MelleVel.Location.Popups.SelectLocationElements
{
	public class DefaultLocationCard : BaseLocationCard
	{
		protected override string		LocationID				{ get{ return "Default";}}
		
		public void OnEnable()
		{
			RefreshAvailabilityContainers();
		}
		
		public override void OnClicked()
		{
			LocationManager.TravelTo();
		}
	}
}
