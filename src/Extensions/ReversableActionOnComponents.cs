using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelleVel.Extensions {
	/// <summary>
	/// A change performed on several components; disposing reverts it on each component it was
	/// performed on, once.
	/// </summary>
	public class ReversableActionOnComponents<T1> : IDisposable where T1 : Component {
		protected Action<T1> RevertCallBack;
		protected List<T1> Performed = new List<T1>();

		public ReversableActionOnComponents(Action<T1> RevertCallBack) {
			this.RevertCallBack = RevertCallBack;
		}

		public void Add(T1 Item, Func<T1, bool> PerformCallBack) {
			if (PerformCallBack(Item)) {
				Performed.Add(Item);
			}
		}

		public void Dispose() {
			var Items = Performed;
			Performed = new List<T1>();
			foreach (var Item in Items) {
				RevertCallBack(Item);
			}
		}
	}

	/// <summary>
	/// As ReversableActionOnComponents, keeping for each component the state its revert needs.
	/// </summary>
	public class ReversableActionOnComponents<T1, T2> : IDisposable where T1 : Component {
		protected Action<T1, T2> RevertCallBack;
		protected List<KeyValuePair<T1, T2>> Performed = new List<KeyValuePair<T1, T2>>();

		public ReversableActionOnComponents(Action<T1, T2> RevertCallBack) {
			this.RevertCallBack = RevertCallBack;
		}

		public void Add(T1 Item, Func<T1, ReversableActionState<T2>> PerformCallBack) {
			var Result = PerformCallBack(Item);
			if (Result != null && Result.ShouldRevert) {
				Performed.Add(new KeyValuePair<T1, T2>(Item, Result.State));
			}
		}

		public void Dispose() {
			var Items = Performed;
			Performed = new List<KeyValuePair<T1, T2>>();
			foreach (var Item in Items) {
				RevertCallBack(Item.Key, Item.Value);
			}
		}
	}
}
