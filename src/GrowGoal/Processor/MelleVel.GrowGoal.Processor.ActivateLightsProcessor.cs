/*
 * Reports light goal progress as the location's total light activations.
 */
namespace MelleVel.GrowGoal.Processor {
	public class ActivateLightsProcessor : BaseGrowGoalProcessor {
		public override double CurrentValue {
			get {
				return this.CurrentLocationState.TotalTimesLightActivated;
			}
		}
	}
}
