/*
 * Tracks which decoration items the player owns and has equipped, applies their skins to
 * registered scene controllers, and runs boost and cooldown timers. Controllers register
 * themselves and at once receive skins for every applied decoration. Later equips go through
 * SwapInternal, which records the choice in ItemDecorationState and then pushes the skin to each
 * active controller through SwapSkinInternal. Settings come from GameSettingsManager and player
 * state from PlayerStateManager, and Construct must run before any other member uses them.
 * OnAddSeconds advances boost time before cooldowns, and popups are shown only while a GameScene
 * is active.
 */
using System.Collections.Generic;
using System.Linq;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.ItemDecoration.Elements;
using MelleVel.ItemDecoration.Settings;
using MelleVel.ItemDecoration.State;
using MelleVel.Localization;
using MelleVel.Persisting.Base;
using MelleVel.RemoteAssets;
using MelleVel.RemoteAssets.Base;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.State.Elements;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.ItemDecoration
{
	public class ItemDecorationManager : BasePersistingSubManager
	{
		/// <summary>
		/// Backing list for RegisteredControllers; read it through that property, which prunes
		/// controllers on every access.
		/// </summary>
		protected List<IItemDecorationController> mRegisteredControllers;
		protected GameSettingsManager GameSettingsManager;
		protected PlayerStateManager PlayerStateManager;
		protected StageManager StageManager;
		protected DiContainer DiContainer;
		protected GameTime.TimeManager TimeManager;
		/// <summary>
		/// Skin loaders keyed by prefab name, filled lazily by GetItemSkinLoader, so settings that
		/// share a prefab name share one loader.
		/// </summary>
		protected Dictionary<string, ItemSkinLoader> BundleLoaders = new Dictionary<string, ItemSkinLoader>();

		public ItemCollectionSetting ItemCollectionSetting
		{
			get
			{
				// Returns null instead of throwing while settings are not loaded yet, so callers
				// can test for it before iterating.
				if ( GameSettingsManager == null ||
				     GameSettingsManager.Setting == null ||
				     GameSettingsManager.Setting.ItemDecorationsSetting == null )
				{
					return null;
				}

				return GameSettingsManager.Setting.ItemDecorationsSetting;
			}
		}

		public ItemDecorationState ItemDecorationState
		{
			get
			{
				return PlayerStateManager.State.ItemDecorationState;
			}
		}

		public bool ItemStorePopupVisible
		{
			get
			{
				// Any failure while walking the scene's popup chain counts as not visible.
				try
				{
					if ( StageManager.ActiveScene is GameScene )
					{
						return ( StageManager.ActiveScene as GameScene ).ControllerSettings.PopupManager.ItemStorePopup.gameObject.activeInHierarchy;
					}
				}
				catch {}

				return false;
			}
		}
		public List<IItemDecorationController> RegisteredControllers
		{
			get
			{
				if ( mRegisteredControllers == null )
				{
					mRegisteredControllers = new List<IItemDecorationController>();
				}

				// Rebuilds the list on every read, keeping only controllers whose GameObject
				// exists and is active itself. A controller whose check throws is dropped too.
				// Example: three registered and one disabled gives a list of two.
				var InactiveRegisteredControllers = new List<IItemDecorationController>();

				for ( var i = 0; i < mRegisteredControllers.Count; i++ )
				{
					try
					{
						if ( mRegisteredControllers[i] != null &&
						     mRegisteredControllers[i].gameObject != null &&
						     mRegisteredControllers[i].gameObject.activeSelf )
						{
							InactiveRegisteredControllers.Add( mRegisteredControllers[i] );
						}
					}
					catch {}
				}

				mRegisteredControllers = InactiveRegisteredControllers;

				return mRegisteredControllers;
			}
		}

		public void RegisterController( IItemDecorationController ItemController )
		{
			// Duplicates are ignored, so a controller is not given the same skins twice.
			if ( RegisteredControllers.Contains( ItemController ) )
			{
				return;
			}

			RegisteredControllers.Add( ItemController );

			// Brings a new controller up to date with every decoration already equipped. An ID
			// missing from the settings yields a null setting, which SwapSkinInternal ignores.
			foreach ( var AppliedDecorationItem in ItemDecorationState.AppliedDecorations )
			{
				if ( string.IsNullOrEmpty( AppliedDecorationItem.Value.Value ) == false )
				{
					var decorationSetting = ItemCollectionSetting.Where( p => p.ItemID == AppliedDecorationItem.Value.Value ).FirstOrDefault();
					
					SwapSkinInternal( ItemController, decorationSetting );
				}
			}
		}

		public void SwapSkinInternal( IItemDecorationController ItemController,
		                              ItemDecorationSetting ItemSetting ) 
		{
			if ( ItemSetting == null )
				return;
		    
			if ( ItemController == null )
				return;

			if ( ItemController.gameObject == null )
			{
				return;
			}

			// A controller only receives skins for item types it lists as supported.
			if ( !ItemController.SupportedTypes.Contains( ItemSetting.ItemType ) )
			{
				return;
			}

			// Waits for the first non-null skin from the bundle, which may still be downloading.
			// The subscription ends early if either the controller's or the manager's GameObject
			// is disabled, and it is disposed when either is destroyed.
			ItemSetting.SkinBundle.Skin.Where(x=>x != null).FirstOrDefault().TakeUntilDisable( ItemController.gameObject ).TakeUntilDisable( gameObject ).Subscribe(
				Skin =>
				{
					if ( Skin == null )
					{
						return;
					}

					ItemController.Apply( Skin , ItemSetting.ItemType);
				} ).AddTo( ItemController.gameObject ).AddTo( this );
		}

		public void UnregisterController( IItemDecorationController ItemController )
		{
			if ( RegisteredControllers.Contains( ItemController ) )
			{
				RegisteredControllers.Remove( ItemController );
			}
		}
		public override void OnGameSettingsLoaded()
		{
			// Starts the skin bundle download for every configured item as soon as settings
			// arrive.
			GameSettingsManager.Setting.ItemDecorationsSetting.ForEach(
				Item =>
				{
					Item.SkinBundle.DownloadBundles();
				} );
		}

		public override void OnGameStateLoaded()
		{
			if ( ItemCollectionSetting != null )
			{
				// Clears each setting's cached state when new player state loads.
				ItemCollectionSetting.ForEach( e =>
				               {
					               e.ClearStateCache();
				               } );
			}

			if ( ItemCollectionSetting != null && ItemDecorationState != null )
			{
				foreach ( var Item in ItemDecorationState.AppliedDecorations )
				{
					if ( Item.Value == null )
					{
						continue;
					}

					// An equipped ID that is absent from the current settings is reset to empty,
					// which leaves that slot unequipped.
					if ( string.IsNullOrEmpty( Item.Value.Value ) == false &&
					     !ItemCollectionSetting.Any( x => x.ItemID == Item.Value.Value ) )
					{
						Item.Value.Value = string.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Returns null when nothing of this type is equipped.
		/// </summary>
		public ItemState GetEquippedItemState( ItemDecorationType itemType )
		{
			var EquippedID = ItemDecorationState.GetEquippedReactive( itemType ).Value;

			if ( string.IsNullOrEmpty( EquippedID ) == false )
			{
				var ItemState = ItemDecorationState.GetItemState2( EquippedID );

				return ItemState;
			}

			return null;
		}

		public ItemDecorationSetting GetEquippedItemSetting( ItemDecorationType itemType )
		{
			var EquippedID = ItemDecorationState.GetEquippedReactive( itemType ).Value;

			if ( string.IsNullOrEmpty( EquippedID ) == false )
			{
				// Null when the equipped ID has no matching setting.
				var selectedItem = ItemCollectionSetting.Where( x => x.ItemID == EquippedID ).FirstOrDefault();

				return selectedItem;
			}

			return null;
		}

		public void ClearBoostState( ItemDecorationBoostTypes BoostType )
		{
			// Ends the boost at once and, when the boosting item is still configured, starts that
			// item's full cooldown.
			var BoostState = ItemDecorationState.GetBoostState( BoostType );
			var ItemState = ItemDecorationState.GetItemState2( BoostState.ItemID );

			var Item = ItemCollectionSetting.Where( x => x.ItemID == ItemState.ItemID ).FirstOrDefault();

			BoostState.ResetTime( 0 );

			if ( Item != null )
			{
				ItemState.CoolDownTimeLeft.Value = Item.CooldownTimer;
			}
		}

		public void SwapDefault( ItemDecorationType itemType )
		{
			// State is reset first, then every registered controller that supports the type
			// restores its default look.
			ItemDecorationState.RestoreDefault( itemType );

			RegisteredControllers.Where( x => x.SupportedTypes.Contains( itemType ) ).ToList()
				.ForEach(
					Controller =>
					{
						Controller.RestoreDefault( itemType );
					} );
		}

		public void Swap( ItemDecorationSetting ItemSetting )
		{
			var ItemState = ItemSetting.ItemState;

			// Only purchased items can be equipped; for other items the call does nothing.
			if ( ItemState.Purchased.Value )
			{
				SwapInternal( ItemSetting );
			}
		}

		public void Unlock( string ItemID )
		{
			var ItemSetting = ItemCollectionSetting.Where( x => x.ItemID == ItemID ).FirstOrDefault();

			if ( ItemSetting != null )
			{
				Unlock( ItemSetting );
			}
		}

		public void Unlock( ItemDecorationSetting ItemSetting )
		{
			var ItemState = ItemSetting.ItemState;

			if (ItemState != null)
			{
				// On first purchase the item is marked owned and the permanent harvest bonus is
				// refreshed. The item is equipped automatically when nothing of its type is
				// equipped yet.
				if (ItemState.Purchased.Value == false)
				{
					ItemState.Purchased.Value = true;

					PlayerStateManager.CurrentLocationState.RecalculatePermanentHarvestBonus();

					var EquippedItemSkin = GetEquippedItemSetting( ItemSetting.ItemType );

					if ( EquippedItemSkin == null )
					{
						SwapInternal( ItemSetting );
					}
				}
			}
			
			// Runs on every call, even when the item was already owned or has no state.
			PlayerStateManager.State.GoldBarHudUnlocked.Value = true;
		}

		/// <returns>True - Applied. False - Overriding state will be open.</returns>
		public bool Use( ItemDecorationSetting ItemSetting, bool Override = false )
		{
			var ItemState = ItemSetting.ItemState;

			// Instant harvest applies at once: the season bonus is added and the full cooldown
			// starts. The cooldown is not checked here.
			if ( ItemSetting.BoostType == ItemDecorationBoostTypes.InstantHarvest )
			{
				ItemState.CoolDownTimeLeft.Value = ItemSetting.CooldownTimer;
				PlayerStateManager.CurrentLocationState.SeasonHarvestBonus += ItemSetting.HarvestBonus;

				return true;
			}

			if ( ItemSetting.BoostType == ItemDecorationBoostTypes.LED )
			{
				var BoosteTypeState = ItemDecorationState.GetBoostState( ItemDecorationBoostTypes.LED );

				var HasActiveBoost = BoosteTypeState.IsActive;

				// Without Override, a running LED boost is left untouched.
				if ( HasActiveBoost && !Override )
				{
					return false;
				}

				// Records the item, its transformed booster and the full boost time on the LED
				// boost state.
				ItemDecorationState.GetBoostState( ItemDecorationBoostTypes.LED ).SetItemID( ItemSetting.ItemID )
					.SetDefaultBoost( ItemSetting.BoosterTransformed() ).ResetTime( ItemSetting.BoostTime );

				return true;
			}

			// Any other boost type is not applied.
			return false;
		}

		protected void SwapInternal( ItemDecorationSetting ItemSetting )
		{
			// Equipping an item that is already equipped is a no-op, so controllers are not
			// reapplied.
			var IsEquipped = ItemDecorationState.IsEquipped( ItemSetting.ItemID );

			if ( IsEquipped )
			{
				return;
			}

			ItemDecorationState.Apply( ItemSetting.ItemType, ItemSetting.ItemID );

			RegisteredControllers.ForEach(
				Controller =>
				{
					SwapSkinInternal( Controller, ItemSetting );
				} );
		}
		
		/// <summary>
		/// Lowers the cooldown by TimePassed, clamped at zero. It raises the store notification
		/// only on the step that reaches zero while the store popup is closed. Example: 10 left and
		/// 15 passed gives 0, and because 10 is greater than 0 the flag is set; a later call with 0
		/// left sets nothing.
		/// </summary>
		protected void OnAddCoolDownTimer( ItemState ItemState, double TimePassed )
		{
			var LastTimeSpan = ItemState.CoolDownTimeLeft.Value;
			var NewTimeSpan = ItemState.CoolDownTimeLeft.Value - TimePassed;

			if ( NewTimeSpan < 0 )
			{
				NewTimeSpan = 0;
			}

			if ( ItemState.CoolDownTimeLeft.Value != NewTimeSpan )
			{
				ItemState.CoolDownTimeLeft.Value = NewTimeSpan;
			}

			if ( LastTimeSpan > ItemState.CoolDownTimeLeft.Value &&
			     ItemState.CoolDownTimeLeft.Value == 0 &&
			     !ItemStorePopupVisible )
			{
				ItemDecorationState.HasUpdatedNotification.Value = true;
			}
		}

		public void OnAddSeconds( double TimePassed )
		{
			//Do not use linq with state!

			for ( var i = 0; i < ItemCollectionSetting.Count; i++ )
			{
				var ItemSetting = ItemCollectionSetting[i];

				var ItemState = ItemSetting.ItemState;

				// Each item reads the boost state for its own boost type, and only the item that
				// owns that boost takes the boost branch.
				var BoostState = ItemDecorationState.GetBoostState( ItemSetting.BoostType );

				// While an item's boost runs, its cooldown is frozen and only boost time drops.
				// Example: 5 s of boost left and 8 s passed ends the boost at 0 and restarts the
				// cooldown at CooldownTimer, and then the 3 s overshoot is subtracted from the
				// cooldown.
				if ( BoostState.ItemID == ItemSetting.ItemID && BoostState.TimeLeft() > 0 )
				{
					double ItemCoolDown = 0;
					var BoosterTimeLeft = BoostState.TimeLeft() - TimePassed;

					if ( BoosterTimeLeft <= 0 )
					{
						ItemCoolDown = System.Math.Abs( BoosterTimeLeft );

						ItemState.CoolDownTimeLeft.Value = ItemSetting.CooldownTimer;
						BoosterTimeLeft = 0;
					}

					BoostState.SetTime( BoosterTimeLeft );

					if ( ItemCoolDown > 0 )
					{
						OnAddCoolDownTimer( ItemState, ItemCoolDown );
					}
				}
				else
				{
					// Items without a running boost only count down their cooldown.
					OnAddCoolDownTimer( ItemState, TimePassed );
				}
			}
		}

		/// <summary>
		/// Shows the override confirmation with a copy of the booster, so the caller's booster is
		/// not changed. For LED, the current Lights boost effect is added so the popup shows the
		/// combined effect. Outside a GameScene nothing is shown and CallBack is never invoked.
		/// </summary>
		public void ShowConfirmPopup( ItemDecorationBoostTypes ItemType, Booster Booster,
		                              string TimeLeft,
		                              System.Action CallBack )
		{
			var ConfirmBooster = new Booster
			{
				BoosterEffect = Booster.BoosterEffect, BoosterType = Booster.BoosterType
			};

			if ( ItemType == ItemDecorationBoostTypes.LED )
			{
				var InactiveState = CurrentLocationState.GetBoost( BoostTypes.Lights );

				var InactiveBooster = CurrentLocationState.ActiveBoostWithMultiplyer( InactiveState );

				ConfirmBooster.BoosterEffect += InactiveBooster.BoosterEffect;
			}

			if ( StageManager.ActiveScene is GameScene )
			{
				(StageManager.ActiveScene as GameScene).ControllerSettings.PopupManager.ItemBoostOverrideConfirmationPopup
				.SetAcceptCallBack( CallBack ).Show( ConfirmBooster.ToReadable(), TimeLeft );
			}
		}

		public void ShowPurchasedPopup( Sprite sprite, string name )
		{
			if ( StageManager.ActiveScene is GameScene )
			{
				(StageManager.ActiveScene as GameScene).ControllerSettings.PopupManager.ItemDecorationPurchasePopup.Show(
				                                                                                                         sprite, name );
			}
		}

		public void ShowPurchasedConfirmPopup( string ItemName, Currency ItemCost, CurrencyTypes Currency,
		                                       System.Action CallBack )
		{
			if ( StageManager.ActiveScene is GameScene )
			{
				(StageManager.ActiveScene as GameScene).ControllerSettings.PopupManager.ItemPurchaseConfirmationPopup
				.SetAcceptCallBack( CallBack ).Show( ItemName, ItemCost, Currency );
			}
		}
		
		/// <summary>
		/// Maps a decoration type to its boost type; any other type gives None.
		/// </summary>
		public ItemDecorationBoostTypes GetItemTypeFromItemBoostType( ItemDecorationType itemType )
		{
			if ( itemType == ItemDecorationType.InstantHarvest )
			{
				return ItemDecorationBoostTypes.InstantHarvest;
			}

			if ( itemType == ItemDecorationType.LED )
			{
				return ItemDecorationBoostTypes.LED;
			}

			return ItemDecorationBoostTypes.None;
		}

		protected GrowLocationState CurrentLocationState => PlayerStateManager.CurrentLocationState;

		protected LocationGameSettings CurrentLocationSetting => GameSettingsManager.CurrentLocationSettings;

		public bool IsItemUnlocked( ItemDecorationSetting ItemSetting )
		{
			var ItemState = ItemSetting.ItemState;

			if ( ItemState != null )
			{
				return ItemState.Purchased.Value;
			}

			return false;
		}

		/// <summary>
		/// Keeps one loader per prefab name. It is created on first request as a component on the
		/// manager's GameObject through the container, so its injections run, and is reused
		/// afterwards.
		/// </summary>
		public ItemSkinLoader GetItemSkinLoader( ItemDecorationSetting Setting )
		{
			if ( BundleLoaders.ContainsKey( Setting.PrefabName ) == false )
			{
				var ItemLoader = DiContainer.InstantiateComponent<ItemSkinLoader>( gameObject );

				ItemLoader.SkinID = Setting.PrefabName;

				BundleLoaders.Add( Setting.PrefabName, ItemLoader );
			}

			return BundleLoaders[Setting.PrefabName];
		}

		public LocalizedTextParameters GetMessageForCard( ItemDecorationSetting ItemSetting )
		{
			var TextParameter = new LocalizedTextParameters();

			// Bonuses are stored as fractions and shown as whole percentages, e.g. 0.25 becomes
			// "25".
			TextParameter.SetParameter( "seasonHarvestBonus",
			                            ( ItemSetting.HarvestBonus * 100f ).ToString( "n0" ) );
			TextParameter.SetParameter( "permanentHarvestBonus",
			                            ( ItemSetting.PermanentHarvestBonus * 100f ).ToString( "n0" ) );
			TextParameter.SetParameter( "cash.many",
			                            GameSettingsManager.CurrentLocationSettings.CashManyName );
			// Cooldown seconds are rendered in a single time unit.
			TextParameter.SetParameter( "cooldownTime",
			                            System.TimeSpan.FromSeconds( (double)ItemSetting.CooldownTimer ).ToSingleUnit() );

			TextParameter.SetText( ItemSetting.Message );

			// For LED items the multiplier shown is the current Lights boost effect plus the
			// item's own effect, e.g. 2 + 1.5 gives "3.5x".
			if ( ItemSetting.BoostType == ItemDecorationBoostTypes.LED )
			{
				var InactiveBooster = CurrentLocationState.ActiveBoostWithMultiplyer(
				                                                                     CurrentLocationState
				                                                                      .GetBoost(
				                                                                                BoostTypes.Lights ) );

				var BoostEffect = InactiveBooster.BoosterEffect;

				BoostEffect += ItemSetting.BoostEffect;

				TextParameter.SetParameter( "multiplier", BoostEffect + "x" );

				TextParameter.SetParameter( "time",
				                            System.TimeSpan.FromSeconds( (double)ItemSetting.BoostTime ).ToSingleUnit() );
			}

			return TextParameter;
		}

		/// <summary>
		/// Zenject calls this on injection, and every other member relies on these references.
		/// </summary>
		[Inject]
		public void Construct( GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager,
		                       StageManager stageManager, DiContainer diContainer)
		{
			GameSettingsManager = gameSettingsManager;
			PlayerStateManager  = playerStateManager;
			StageManager        = stageManager;
			DiContainer         = diContainer;
		}
	}
}
