/*
 * Reports DJ goal progress as the location's total DJ activations.
 */
namespace MelleVel.GrowGoal.Processor {
	public class ActivateDjProcessor : BaseGrowGoalProcessor {
		public override double CurrentValue {
			get {
				return this.CurrentLocationState.TotalTimesDjActivated;
			}
		}
	}
}
