/*
 * Reports bake sale goal progress as the location's total purchases.
 */
namespace MelleVel.GrowGoal.Processor {
	public class BakeSaleProcessor : BaseGrowGoalProcessor {
		public override double CurrentValue {
			get {
				return this.CurrentLocationState.TotalBakeSalePurchases;
			}
		}
	}
}
