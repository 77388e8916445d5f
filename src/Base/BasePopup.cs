/*
 * Base behaviour for popups that are queued through a BasePopupManager. Show builds a
 * PopupTrigger, re-enables buttons, plays the open sound and enqueues the trigger with the
 * Manager. The hide paths play the close sound, dequeue, and then fire the auto or manual callback
 * followed by the general one. OnPopupShowed opens inventory panels according to HasInventory and
 * keeps their disposables in PopupLocks. OnPopupHid, which OnDisable also calls, releases them.
 * Initialize must set Manager, and Zenject's Construct must run, before any show, hide or sound
 * call.
 */
using UnityEngine;
using System;
using Zenject;
using MelleVel.Localization;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using MelleVel.DataTypes;
using UniRx;
using MelleVel.Common.Base;
using Newtonsoft.Json;
using MelleVel.Scenes.Game;
using MelleVel.Dependency;
using MelleVel.Extensions;
using MelleVel.Sound;
using MelleVel.Scenes.Game.Elements;
using MelleVel.State;

namespace MelleVel.Base
{
	public class BasePopup : BaseComponent
	{
		public Transform Container;
		public Action<BasePopup> AutoHideCallBack;
		public Action<BasePopup> ManualHideCallBack;
		public Action<BasePopup> GeneralHideCallBack;

		/// <summary>
		/// Created on first access to IsManualHideTriggerAllowed.
		/// </summary>
		private ReactiveBool mIsManualHideTriggerAllowed;
		/// <summary>
		/// Holds the reverters made by DisableButtons; clearing it disposes them, which puts the
		/// buttons back.
		/// </summary>
		protected CompositeDisposable DisableButtonRevertable;
		protected Dictionary<string, string> ParameterizedValues = new Dictionary<string, string>();
		/// <summary>
		/// Disposables returned by the inventory panels' Show calls; OnPopupHid clears, and so
		/// disposes, them.
		/// </summary>
		CompositeDisposable PopupLocks = new CompositeDisposable();

		[NonSerialized, JsonIgnore]
		protected LocalizationManager LocalizationManager;

		[NonSerialized, JsonIgnore]
		PlayerStateManager PlayerStateManager;

		[NonSerialized, JsonIgnore]
		protected SoundManager SoundManager;

		[NonSerialized, JsonIgnore]
		GameScene GameScene;

		[NonSerialized, JsonIgnore]
		protected DependencyManager DependencyManager;

		/// <summary>
		/// Searches the children, including inactive ones, on every read; it is null when no
		/// overlay child exists.
		/// </summary>
		public PopupOverlayComponent Overlay { get { return GetComponentInChildren<PopupOverlayComponent>(true); }}
		public bool IsVisible { get; set; } = false;
		public bool IsQueued { get; protected set; } = false;
		public bool IsActiveInHierarchy { get { return gameObject.activeInHierarchy; } }
		public virtual GameInterfaceType InterfaceType { get { return GameInterfaceType.PopupGeneric; } }
		public virtual GameInterfaceType? FixedLeftInterfaceType { get { return null; } }
		public virtual bool SwitchInterface { get { return true; } }
		public BasePopupManager Manager { get; set; }
		public virtual bool HidePreviousPopupOnShow { get { return true; } }
		protected List<LocalizedText> LocalizedTextFields { get; private set; }

		protected virtual bool ManualHideTriggerAllowedDefault {
			get { return true; }
		}


		public virtual bool IsAutoHideTriggerAllowed { get { return true; } }

		public virtual ReactiveBool IsManualHideTriggerAllowed {
			// The first read fixes the starting value from ManualHideTriggerAllowedDefault; later
			// changes go through the reactive value itself.
			get { if (mIsManualHideTriggerAllowed == null) mIsManualHideTriggerAllowed = new ReactiveBool(ManualHideTriggerAllowedDefault); return mIsManualHideTriggerAllowed; }
		}

		public virtual bool IsAllowedClose {
			get {
				// Without the includeInactive flag this finds only active ManualHideTrigger
				// children, so a popup whose trigger is inactive reports false.
				var manualHideTrigger = GetComponentInChildren<ManualHideTrigger>();
				if(manualHideTrigger != null)
					return IsManualHideTriggerAllowed.Value;
                else
					return false;
			}
		}

		public virtual GrowLocationState InventoryState {
			get { return PlayerStateManager.CurrentLocationState; }
		}

		public virtual InventoryFlag HasInventory {
			get { return InventoryFlag.None; }
		}

        public virtual int Priority {
			get {
				return 1;
			}
		}

		/// <summary>
		/// Unity calls this when the object is disabled, so deactivating the popup also releases
		/// the inventory locks without going through a hide method.
		/// </summary>
		public virtual void OnDisable() {
            OnPopupHid();
        }

        /// <summary>
        /// HidePreviousPopupOnShow keeps PopupTrigger's own default unless an override is given,
        /// for example Show(true, false) gives Force true and HidePreviousPopupOnShow false.
        /// </summary>
        protected PopupTrigger GenerateTrigger(bool ForceShow = false, bool? OverrideHidePreviousPopup = null) {
			PopupTrigger trigger = new PopupTrigger { Force = ForceShow };

			if (OverrideHidePreviousPopup != null)
				trigger.HidePreviousPopupOnShow = (bool) OverrideHidePreviousPopup;

			return trigger;
		}

		public virtual void Show(bool ForceShow = false, bool? OverrideHidePreviousPopup = null) {
			Show(GenerateTrigger(ForceShow, OverrideHidePreviousPopup));
		}

		public virtual void Show(PopupTrigger Trigger) {
			// Buttons left disabled by DisableButtons during an earlier showing are re-enabled
			// before the popup is queued again.
			RestoreButtons();
			PlayOpenSound();
			Trigger.Popup = this;
			Manager.Enqueue(Trigger);
		}

		/// <summary>
		/// Dequeues only; the hide callbacks are invoked by AutoHide and ManualHide after this
		/// returns.
		/// </summary>
		protected virtual void DOHide() {
			PlayCloseSound();
			Manager.Dequeue(this);
		}

		public virtual void AutoHide() {
			DOHide();

			if(AutoHideCallBack != null)
				AutoHideCallBack(this);
			
			if(GeneralHideCallBack != null)
				GeneralHideCallBack(this);
		}

		public virtual void ManualHide() {
			DOHide();

			if(ManualHideCallBack != null)
				ManualHideCallBack(this);
			
			if(GeneralHideCallBack != null)
				GeneralHideCallBack(this);
		}

		/// <summary>
		/// Returns this popup cast to T so setup calls can be chained; a T the popup is not an
		/// instance of throws InvalidCastException.
		/// </summary>
		public T SetAutoHideCallBack<T>(Action<BasePopup> callBack) where T : BasePopup {
			AutoHideCallBack = callBack;
			return (T)this;
		}

		public T SetManualHideCallBack<T>(Action<BasePopup> callBack) where T : BasePopup {
			ManualHideCallBack = callBack;
			return (T)this;
		}

		public T SetGeneralHideCallBack<T>(Action<BasePopup> callBack) where T : BasePopup {
			GeneralHideCallBack = callBack;
			return (T)this;
		}

		public virtual T ReleaseCallBack<T>() where T : BasePopup {
			AutoHideCallBack = null;
			ManualHideCallBack = null;
			GeneralHideCallBack = null;
			return (T)this;
		}

		protected virtual void PlayOpenSound() {
			SoundManager.TriggerEvent("OnPopupOpen", Fabric.EventAction.PlaySound);
		}

		protected virtual void PlayCloseSound() {
			SoundManager.TriggerEvent("OnPopupClose", Fabric.EventAction.PlaySound);
		}

		public void DisableButtons() {
			// One container is reused: clearing it first reverts buttons from any earlier call
			// before every active Button child is disabled again.
			if(DisableButtonRevertable == null)
				DisableButtonRevertable = new CompositeDisposable();
			else
				DisableButtonRevertable.Clear();

			GetComponentsInChildren<Button>()
				.EachComponent<Button, ReversableDisabledButtonStateContainer>(
					(Button) => { var Material = ReversableDisabledButtonStateContainer.Create(DependencyManager, Button);  bool shouldCallRevert = Material != null; return new ReversableActionState<ReversableDisabledButtonStateContainer> (shouldCallRevert, Material);  },
					(Button, Material) => { if(Button != null) Material.Revert(); }
			).AddTo(DisableButtonRevertable);
		}

		public void RestoreButtons() {
			if(DisableButtonRevertable != null)
				DisableButtonRevertable.Clear();
		}

		protected void SetDynamicTextParameter(string Key, string Value) {
			ParameterizedValues[Key] = Value;
		}

		/// <summary>
		/// The component list is built once: the first call adds a LocalizedText to every
		/// TextMeshProUGUI child, including inactive ones, that lacks one. Text added afterwards is
		/// not picked up. Each call passes the whole parameter dictionary to every cached field.
		/// </summary>
		protected void RefreshDynamicTextElements()
		{
			if (LocalizedTextFields == null)
			{
				var all = gameObject.GetComponentsInChildren<TextMeshProUGUI>(true);
                all.Where(x => x.GetComponent<LocalizedText>() == null).ToList().ForEach(Item => { Item.gameObject.AddComponent<LocalizedText>(); });

				LocalizedTextFields = all.Select(x => x.GetComponent<LocalizedText>()).Where(x => x != null)
				.ToList();
			}

			foreach (var item in LocalizedTextFields)
			{
				item.SetParameters(ParameterizedValues);
			}
		}

		protected virtual float MaxScale {
			get { return 1f; }
		}

		protected virtual Vector2 ScaleOffset {
			get { return Vector2.zero; }
		}

		/// <summary>
		/// Fits the container's height into the overlay's height, capped at MaxScale. For example,
		/// overlay 800, container 1000 and ScaleOffset.y 0 give scale 0.8, while a container of 600
		/// gives 1.33, capped at 1.
		/// </summary>
		protected void ScaleToScreenSizeHeight() {
			RectTransform OverlayRectTransform = Overlay.transform as RectTransform;
			RectTransform ContainerRectTransform = Container.transform as RectTransform;
			float overlayHeight = OverlayRectTransform.rect.height;
			float containerHeight = ContainerRectTransform.rect.height + ScaleOffset.y;
			float scale = MaxScale;
			scale = Mathf.Min (MaxScale, overlayHeight / containerHeight);
			ContainerRectTransform.localScale = new Vector3(scale, scale, 1f);
		}

		public virtual void OnPopupShowed() {
			// Each test needs the flag's bits to be set in HasInventory, so combined flags open
			// several panels.
			if ((HasInventory & InventoryFlag.Coins) == InventoryFlag.Coins)
				PopupLocks.Add(GameScene.LayoutReferences.CoinsInventory.Show(InventoryState));
			if ((HasInventory & InventoryFlag.Cash) == InventoryFlag.Cash)
				PopupLocks.Add(GameScene.LayoutReferences.CashInventory.Show(InventoryState));
			if ((HasInventory & InventoryFlag.Gems) == InventoryFlag.Gems)
				PopupLocks.Add(GameScene.LayoutReferences.GemsInventory.Show());
			// Gold bars open only when the panel reports CanShow and the GoldBars flag is set.
			if (GameScene.LayoutReferences.GoldBarsInventory.CanShow)
				if ((HasInventory & InventoryFlag.GoldBars) == InventoryFlag.GoldBars)
					PopupLocks.Add(GameScene.LayoutReferences.GoldBarsInventory.Show());
		}

		public void OnPopupHid() {
			// The chain skips clearing once this popup or the scene has been destroyed, because
			// Unity's overloaded null check reports destroyed objects as null.
			if(this != null)
				if(GameScene != null)
					if(GameScene.gameObject != null)
						if(GameScene.LayoutReferences != null)
							if(PopupLocks.Count > 0)
        						PopupLocks.Clear();
        }

		/// <summary>
		/// Must run before Show or any hide method, since they call Manager directly.
		/// </summary>
		public void Initialize(BasePopupManager PopupManager) {
			 Manager = PopupManager;
		}

        /// <summary>
        /// IsQueued is only changed by outside calls to OnQueued and OnDequeued.
        /// </summary>
        public void OnQueued() {
            IsQueued = true;
        }

        public void OnDequeued() {
            IsQueued = false;
        }

		/// <summary>
		/// Zenject calls this on injection and supplies the managers that the sound, inventory and
		/// button code relies on.
		/// </summary>
		[Inject]
		public void Construct(LocalizationManager localizationManager, PlayerStateManager playerStateManager, DependencyManager DependencyManager, SoundManager soundManager, GameScene gameScene)
		{
			LocalizationManager = localizationManager;
			PlayerStateManager = playerStateManager;
			this.DependencyManager = DependencyManager;
			SoundManager = soundManager;
			GameScene = gameScene;
		}
	}
}
