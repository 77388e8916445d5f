/*
 * Base for boot loaders. The scene hands in its progress and completion callbacks through
 * StartLoader, and subclasses report back through TriggerProgress and TriggerComplete. Weight sets
 * the loader's share of the bar, and InstantProgress asks the scene to fill the bar at once
 * instead of easing.
 */
using Zenject;
using System;
using MelleVel.Common.Base;
using MelleVel.Dependency;
using MelleVel.Extensions;
using MelleVel.GameTime;
using MelleVel.Persisting;
using MelleVel.RemoteAssets;
using MelleVel.Server;
using MelleVel.Settings;
using MelleVel.State;
using UnityEngine;

namespace MelleVel.Scenes.Bootup.Loaders.Base {
	public abstract class BaseLoader : BaseComponent {
		public abstract float Weight { get;}
		public virtual bool InstantProgress { get { return false; } }

		protected ProgressCallBackHandler OnProgressCallBack;
		protected CompleteCallBackHandler OnCompleteCallBack;

		protected virtual string Tag { get { return this.GetType().Name.ToString(); }}
		public bool IsCompleted { get; set; }
		
		protected DependencyManager DependencyManager;
		protected GameSettingsManager GameSettingsManager;

		[Inject]
		public void Construct(
			DependencyManager dependencyManager,
			GameSettingsManager gameSettingsManager
		) {
			DependencyManager = dependencyManager;
			GameSettingsManager = gameSettingsManager;
		}
		
		public virtual void OnDisable() {
        }

        public virtual void OnEnable() {
			
        }
		/// <summary>
		/// The callbacks are stored before the subclass starts its work, so anything it reports,
		/// even synchronously, reaches the scene.
		/// </summary>
		public void StartLoader(ProgressCallBackHandler ProgressCallBack, CompleteCallBackHandler CompleteCallBack) {
			this.OnProgressCallBack = ProgressCallBack;
			this.OnCompleteCallBack = CompleteCallBack;
			StartLoader();
		}
		public abstract void StartLoader();

		public virtual void TriggerProgress(float Progress) {
			if (OnProgressCallBack != null) {
				OnProgressCallBack(this, Progress);
			}
		}

		public virtual void TriggerComplete() {
			// Reporting full progress first lets the bar reach this loader's whole weight before
			// the scene counts it as completed.
			this.TriggerProgress(1f);
			IsCompleted = true;
			if (OnCompleteCallBack != null) {
				OnCompleteCallBack(this);
			}
		}
	}

}
