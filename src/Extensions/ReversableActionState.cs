namespace MelleVel.Extensions {
	/// <summary>
	/// What a performed action kept for its revert, and whether it has anything to revert.
	/// </summary>
	public class ReversableActionState<T> {
		public bool ShouldRevert { get; private set; }
		public T State { get; private set; }

		public ReversableActionState(bool ShouldRevert, T State) {
			this.ShouldRevert = ShouldRevert;
			this.State = State;
		}
	}
}
