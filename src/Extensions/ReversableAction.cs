using System;

namespace MelleVel.Extensions {
	/// <summary>
	/// Performs a change at once and reverts it, a single time, when disposed.
	/// </summary>
	public class ReversableAction : IDisposable {
		protected Action RevertCallBack;

		public static ReversableAction Perform(Action PerformCallBack, Action RevertCallBack) {
			PerformCallBack();
			return new ReversableAction { RevertCallBack = RevertCallBack };
		}

		public void Dispose() {
			var Revert = RevertCallBack;
			RevertCallBack = null;
			if (Revert != null) {
				Revert();
			}
		}
	}
}
