/*
 * Store card for one purchasable decoration. Setup must run first to bind the item settings and
 * state, because OnEnable subscribes to them: download progress and skin, purchase flag, equipped
 * item, cooldown and boost timers, and the balance of the item's currency. These streams drive
 * RefreshLayout or the lighter RefreshMessage. RefreshLayoutInternal recomputes cached flags that
 * choose exactly one action button, and OnCardClicked routes clicks by the same flags. A purchase
 * goes through a confirmation popup, deducts the currency, unlocks the item, plays an animation
 * and then auto-equips.
 */
using MelleVel.Assets;
using MelleVel.Extensions;
using MelleVel.ItemDecoration.Animations.Purchase;
using MelleVel.ItemDecoration.Elements;
using MelleVel.ItemDecoration.Settings;
using MelleVel.ItemDecoration.State;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Popups;
using MelleVel.Scenes.Game.Popups.NeedMoreGems;
using MelleVel.Settings.Elements;
using MelleVel.Sound;
using MelleVel.State;
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
namespace MelleVel.ItemDecoration.Popups
{
	public class ItemDecorationCard : BaseDecorationCard
	{
		public GameObject ButtonLoader;
		public GameObject ButtonPurchase;
		public GameObject ButtonSwap;
		public GameObject ButtonUse;
		public GameObject ButtonUseDisabled;
		public GameObject ButtonBoostActive;
		public GameObject ButtonEquipped;
		public GameObject ContainerButtonGoldBars;
		public GameObject ContainerButtonGems;
		public GameObject ContainerButtonCoins;
		public TextMeshProUGUI TextGoldBars;
		public TextMeshProUGUI TextGems;
		public TextMeshProUGUI TextCoins;
		public GameObject InUseRibbon;
		public Image ImageIcon;
		public Image ImageLoader;
		public TextMeshProUGUI TextHeader;
		public TextMeshProUGUI TextMessage;
		public TextMeshProUGUI TextLoader;
		public TextMeshProUGUI TextBoostTimeLeft;
		public Image ImageCostCurrency;
		/// <summary>
		/// Latest cooldown seconds from the timer stream, read by RefreshMessage for the countdown
		/// text.
		/// </summary>
		protected double CoolDownTimeLeft;
		/// <summary>
		/// The Is* flags are cached by RefreshLayoutInternal and reused by RefreshMessage and the
		/// timer handlers, so they reflect the last full refresh rather than the live state.
		/// </summary>
		protected bool IsDownloading;
		protected bool IsPurchasable;
		protected bool IsEquipped;
		protected bool IsCoolingDown;
		protected bool IsBoostActive;
		protected bool IsBoostEnabled;
		/// <summary>
		/// The Show* flags are set together in RefreshLayoutInternal; OnCardClicked reads them so
		/// that a card click does what the visible button would do.
		/// </summary>
		protected bool ShowButtonLoader;
		protected bool ShowButtonPurchase;
		protected bool ShowButtonSwap;
		protected bool ShowButtonBoostActive;
		protected bool ShowButtonUseDisabled;
		protected bool ShowButtonUse;
		protected bool ShowButtonEquipped;
		public ItemDecorationSetting ItemSetting { get; protected set; }
		protected ItemDecorationState ItemDecorationState => PlayerStateManager.State.ItemDecorationState;
		public ItemState ItemState { get; protected set; }
		protected ItemStorePopup ParentPopup { get; set; }
		protected ItemDecorationManager ItemDecorationManager;
		protected LocalizationManager LocalizationManager;
		protected PlayerStateManager PlayerStateManager;
		protected AnalyticsManager AnalyticsManager;
		protected StageManager StageManager;
		protected SoundManager SoundManager;
		protected GameScene GameScene;
		/// <summary>
		/// Must be called before the card is enabled, since OnEnable dereferences ItemSetting and
		/// ItemState. Only the cost container for the item's CurrencyType is shown.
		/// </summary>
		public void Setup(ItemDecorationSetting itemSetting, ItemStorePopup Popup)
		{
			ItemSetting = itemSetting;
			ItemState = ItemSetting.ItemState;
			TextHeader.SetLocalText(ItemSetting.Name);
			TextCoins.SetLocalText(ItemSetting.Coins.ToString(true));
			TextGems.SetLocalText(ItemSetting.Gems.ToString(true));
			TextGoldBars.SetLocalText(ItemSetting.GoldBars.ToString(true));
			ContainerButtonGoldBars.SetActiveOptimized(ItemSetting.CurrencyType == CurrencyTypes.Metacurrency);
			ContainerButtonCoins.SetActiveOptimized(ItemSetting.CurrencyType == CurrencyTypes.Money);
			ContainerButtonGems.SetActiveOptimized(ItemSetting.CurrencyType == CurrencyTypes.Gem);
			ParentPopup = Popup;
		}
		public void OnEnable()
		{
			ItemSetting.SkinBundle.Progress.TakeUntilDisable(gameObject).Subscribe(OnLoadProgressChanged).AddTo(this);
			ItemSetting.SkinBundle.Skin.TakeUntilDisable(gameObject).Subscribe(OnPresetGameObjectChanged).AddTo(this);
			ItemState.Purchased.TakeUntilDisable(gameObject).Subscribe(OnPurchasedChanged).AddTo(this);
			ItemDecorationState.GetEquippedReactive(ItemSetting.ItemType).TakeUntilDisable(gameObject).Subscribe(OnEquipedChanged).AddTo(this);
			ItemState.CoolDownTimeLeft.TakeUntilDisable(gameObject).SampleAsTimer().Subscribe(OnCoolDownTimeChanged).AddTo(this);
			ItemDecorationState.GetBoostState(ItemSetting.BoostType).TimeLeftReactive.TakeUntilDisable(gameObject).SampleAsTimer().Subscribe(OnBoostSecondsLeftChanged).AddTo(this);

			// Greys out the purchase button whenever the balance falls below the price; for
			// example, 300 gold bars against a price of 500 disables it. Gem items stay enabled,
			// and a shortage of gems is handled at purchase time by the need-more-gems popup.
			if (ItemSetting.CurrencyType == CurrencyTypes.Metacurrency)
			{
				PlayerStateManager.State.Metacurrency.TakeUntilDisable(gameObject)
				.Subscribe(GoldBars => DODisableInteractible(GoldBars >= ItemSetting.GoldBars)).AddTo(this);
			}
			else if (ItemSetting.CurrencyType == CurrencyTypes.Money)
			{
				PlayerStateManager.CurrentLocationState.Money.TakeUntilDisable(gameObject)
				.Subscribe(Coins => DODisableInteractible(Coins >= ItemSetting.Coins)).AddTo(this);
			}
			else
			{
				DODisableInteractible(true);
			}
		}
		protected void OnPurchasedChanged(bool v)
		{
			RefreshLayout();
		}
		protected void OnBoostSecondsLeftChanged(double TimeLeft)
		{
			// A full refresh is needed only when the boost switches on or off, because that
			// changes the visible button; otherwise only the countdown text and the message are
			// updated.
			bool NewActive = ItemDecorationState.IsBoostActiveForItem(ItemSetting);
			if (IsBoostActive != NewActive)
			{
				RefreshLayout();
			}
			else
			{
				TextBoostTimeLeft.SetLocalText(TimeSpan.FromSeconds(TimeLeft).ToDigitalString());
				RefreshMessage();
			}
		}
		protected void OnCoolDownTimeChanged(double timeLeft)
		{
			CoolDownTimeLeft = timeLeft;
			// While the cooldown counts down, only the message changes. At zero the disabled use
			// button may give way to the use button, so the whole layout is refreshed.
			if (CoolDownTimeLeft > 0.0)
			{
				RefreshMessage();
			}
			else
			{
				RefreshLayout();
			}
		}
		protected void OnEquipedChanged(string ID)
		{
			RefreshLayout();
		}
		protected void OnLoadProgressChanged(float progress)
		{
			// Only values strictly between 0 and 1 show the loader; for example, 0.426 reads
			// "43%". At 1 nothing changes here, and the icon returns when the skin arrives.
			if (progress < 1 && progress > 0)
			{
				ImageIcon.gameObject.SetActive(false);
				ImageLoader.gameObject.SetActive(true);
				TextLoader.SetLocalText((progress * 100).ToString("n0") + "%");
			}
		}
		protected void OnPresetGameObjectChanged(RemoteDecorationItem presetObject)
		{
			// A null skin is ignored. Otherwise the icon replaces the loader and the layout is
			// refreshed.
			if (presetObject != null)
			{
				ImageLoader.gameObject.SetActive(false);
				var sprite = presetObject.Icon;
				ImageIcon.sprite = sprite;
				ImageIcon.gameObject.SetActive(true);
				RefreshLayout();
			}
		}
		protected override void RefreshLayoutInternal()
		{
			IsDownloading = ItemSetting.SkinBundle.Progress.Value < 1;
			IsPurchasable = !ItemState.Purchased.Value;
			IsEquipped = ItemDecorationState.IsEquipped(ItemSetting.ItemID);
			IsCoolingDown = ItemState.CoolDownTimeLeft.Value > 0.0;
			IsBoostActive = ItemDecorationState.IsBoostActiveForItem(ItemSetting);
			IsBoostEnabled = ItemSetting.BoostType != ItemDecorationBoostTypes.None;

			// The conditions exclude one another. While downloading, only the loader shows.
			// Otherwise an unpurchased item shows purchase, and a purchased but unequipped item
			// shows swap. An equipped item with no boost type shows equipped. An equipped item
			// with a boost shows boost-active, disabled use while cooling down, or use. The ribbon
			// follows IsEquipped alone.
			ShowButtonLoader = IsDownloading;
			ShowButtonPurchase = !IsDownloading && !ItemState.Purchased.Value;
			ShowButtonSwap = !IsDownloading && ItemState.Purchased.Value && !IsEquipped;
			ShowButtonBoostActive = !IsDownloading && ItemState.Purchased.Value && IsEquipped && IsBoostActive && IsBoostEnabled;
			ShowButtonUseDisabled = !IsDownloading && ItemState.Purchased.Value && IsEquipped && !IsBoostActive && IsCoolingDown && IsBoostEnabled;
			ShowButtonUse = !IsDownloading && ItemState.Purchased.Value && IsEquipped && !IsBoostActive && !IsCoolingDown && IsBoostEnabled;
			ShowButtonEquipped = !IsDownloading && ItemState.Purchased.Value && IsEquipped && !IsBoostEnabled;

			// Runs after the flags are set, because RefreshMessage branches on them.
			RefreshMessage();

			SwitchButton(ButtonLoader, ShowButtonLoader);
			SwitchButton(ButtonPurchase, ShowButtonPurchase);
			SwitchButton(ButtonSwap, ShowButtonSwap);
			SwitchButton(ButtonBoostActive, ShowButtonBoostActive);
			SwitchButton(ButtonUseDisabled, ShowButtonUseDisabled);
			SwitchButton(ButtonUse, ShowButtonUse);
			SwitchButton(InUseRibbon, IsEquipped);
			SwitchButton(ButtonEquipped, ShowButtonEquipped);
		}
		protected void RefreshMessage()
		{
			if (IsDownloading)
			{
				TextMessage.SetLocalText("[#ItemDecoration.Message.Loader]");
			}
			else if (IsPurchasable || !IsCoolingDown)
			{
				var locMessage = ItemDecorationManager.GetMessageForCard(ItemSetting);
				TextMessage.SetLocalText(locMessage);
			}
			else if (IsCoolingDown)
			{
				string LocalizedMessage = "[#ItemDecoration.Message.RewardReadyIn]";
				LocalizedMessage = LocalizationManager.Resolve(LocalizedMessage).Replace("{time}", TimeSpan.FromSeconds(CoolDownTimeLeft).ToReadableString(true));
				TextMessage.SetLocalText(LocalizedMessage);
			}
		}
		protected void SwitchButton(GameObject ButtonObject, bool Show)
		{
			// Skips SetActive when the object already has the requested state.
			if (ButtonObject.activeSelf != Show)
			{
				ButtonObject.SetActive(Show);
			}
		}
		/// <summary>
		/// When enabled, this clears both materials back to null and makes the button clickable;
		/// when disabled, it applies the shared disable material to the currency icon and the
		/// button background. ButtonPurchase must carry both an Image and a Button.
		/// </summary>
		protected void DODisableInteractible(bool enabled)
		{
			var BuyButtonBackGround = ButtonPurchase.GetComponent<Image>();
			var BuyButton = ButtonPurchase.GetComponent<Button>();
			ImageCostCurrency.material = enabled ? null : AssetResources.Instance.UIDisableMaterial;
			BuyButtonBackGround.material = enabled ? null : AssetResources.Instance.UIDisableMaterial;
			BuyButton.interactable = enabled;
		}
		public void OnCardClicked()
		{
			// Follows the same precedence as the visible buttons, so clicks while loading,
			// equipped, boost-active or use-disabled do nothing.
			if (ShowButtonPurchase)
			{
				OnPurchaseClicked();
			}
			else if (ShowButtonSwap)
			{
				OnEquipClicked();
			}
			else if (ShowButtonUse)
			{
				OnUseClicked();
			}
		}
		public void OnPurchaseClicked()
		{
			if (ItemSetting.CurrencyType == CurrencyTypes.Metacurrency)
			{
				PurchaseWithGoldBars();
			}
			else if (ItemSetting.CurrencyType == CurrencyTypes.Gem)
			{
				PurchaseWithGems();
			}
			else if (ItemSetting.CurrencyType == CurrencyTypes.Money)
			{
				PurchaseWithCoins();
			}
		}
		protected void PurchaseWithGoldBars()
		{
			// Returns silently when the balance is short. The confirm callback completes the
			// purchase only if the deduction succeeds, since the balance can change while the
			// popup is open.
			if (PlayerStateManager.State.Metacurrency.Value < ItemSetting.GoldBars)
			{
				return;
			}

			ItemDecorationManager.ShowPurchasedConfirmPopup(
			ItemSetting.Name,
			ItemSetting.GoldBars,
			ItemSetting.CurrencyType,
			() =>
			{
				if (PlayerStateManager.DeductMetacurrency(ItemSetting.GoldBars))
				{
					OnPurchaseCompleted();
				}
			});
		}
		protected void PurchaseWithCoins()
		{
			if (PlayerStateManager.CurrentLocationState.Money.Value < ItemSetting.Coins)
			{
				return;
			}

			ItemDecorationManager.ShowPurchasedConfirmPopup(
			ItemSetting.Name,
			ItemSetting.Coins,
			ItemSetting.CurrencyType,
			() =>
			{
				if (PlayerStateManager.DeductMoney(ItemSetting.Coins, PlayerStateManager.CurrentLocationState))
				{
					OnPurchaseCompleted();
				}
			});
		}
		protected void PurchaseWithGems()
		{
			// With enough gems, a currency confirmation deducts the gems and completes the
			// purchase. Otherwise the need-more-gems popup opens; on accept, it hides the store
			// and opens the IAP menu with a callback that re-shows the store.
			if (PlayerStateManager.HasGems(ItemSetting.Gems))
			{
				PopupManager.CurrencyConfirmationPopup.SetAcceptCallBack(() =>
				{
					if (PlayerStateManager.DeductGems(ItemSetting.Gems))
					{
						OnPurchaseCompleted();
					}
				}).Show(ItemSetting.Name, ItemSetting.Gems, CurrencyTypes.Gem);
			}
			else
			{
				PopupManager.NeedMoreGemsPopup.ReleaseCallBack<NeedMoreGemsPopup>()
				.SetAcceptCallBack<NeedMoreGemsPopup>(b =>
				{
					ParentPopup.ManualHide();
					GameScene.ToggleIAPMenu(() => ParentPopup.Show(false));
				})
				.Show();
			}
		}
		/// <summary>
		/// Builds the purchase analytics payload, with price, currency type, item type and item ID
		/// as string values.
		/// </summary>
		protected void SendAmplitudeEvent()
		{
			var Dictionary = new Dictionary<string, object>();
			var Price = ItemSetting.CurrencyType == CurrencyTypes.Metacurrency ? ItemSetting.GoldBars : ItemSetting.Gems;
			Dictionary.AddDictionary(new Dictionary<string, object>
			{
				{ "Price",Price.ToString(true)},
				{ "CurrencyType",ItemSetting.CurrencyType.ToString()},
				{ "ItemType",ItemSetting.ItemType.ToString()},
				{ "ItemID",ItemSetting.ItemID}
			});

			AnalyticsManager.SendEvent("DecorationCardPurchased", Dictionary);
		}
		protected void OnPurchaseCompleted()
		{
			// The store is hidden during the purchase animation and re-shown by its callback.
			// Unlock comes before RefreshLayout, so the card already shows the purchased state.
			ParentPopup.ManualHide();
			SendAmplitudeEvent();
			ItemDecorationManager.Unlock(ItemSetting);
			RefreshLayout();
			SoundManager.TriggerEvent("OnPlayerLevelUpSlide");
			DecorationPurchasedAnimationComponent.Show(ItemSetting.Name, ImageIcon.gameObject,
			() =>
			{
				var BoostState = ItemDecorationState.GetBoostState(ItemSetting.BoostType);
				// Auto-equips the new item only when no boost of its type is active, so an active
				// boost is not cleared here without the player's confirmation.
				if (!BoostState.IsActive)
				{
					OnEquipClicked();
				}

				ParentPopup.Show(false);
			});
		}
		public void OnEquipClicked()
		{
			var Boost = ItemDecorationState.GetBoostState(ItemSetting.BoostType);
			// An active boost of this item's type must be confirmed away first; the accept
			// callback clears it and only then swaps.
			if (Boost.IsActive)
			{
				ItemDecorationManager.ShowConfirmPopup(
				ItemSetting.BoostType,
				Boost.DefaultBoost,
				Boost.TimeLeftAsReadable(),
				() =>
				{
					ItemDecorationManager.ClearBoostState(ItemSetting.BoostType);
					Swap();
				});
			}
			else
			{
				Swap();
			}
		}
		public void Swap()
		{
			SoundManager.TriggerEvent("Card/Rare");
			ItemDecorationManager.Swap(ItemSetting);
			RefreshLayout();
		}
		public void OnUseClicked()
		{
			// Instant harvest hides the store, applies the item and flies 3 cash icons from the
			// use button to the harvest vehicle's placeholder.
			if (ItemSetting.BoostType == ItemDecorationBoostTypes.InstantHarvest)
			{
				ParentPopup.ManualHide();
				ItemDecorationManager.Use(ItemSetting);
				GameScene.ControllerSettings.FlyingCoinController.DOAnimateCash(new DooperParameters()
				{
					StartPosition = ButtonUse.transform.position,
					EndPosition = (Vector2)GameScene.ControllerSettings.HarvestController.Vehicle.PlaceHolder.transform.position,
					Count = 3,
					ShowBefore = true
				});
			}
			else
			{
				var Confirmed = ItemDecorationManager.Use(ItemSetting);
				// If Use returns false, a confirm popup shows the current boost; accepting calls
				// Use again with the extra true argument and then hides the store.
				if (!Confirmed)
				{
					var Boost = ItemDecorationState.GetBoostState(ItemSetting.BoostType);
					ItemDecorationManager.ShowConfirmPopup(
					ItemSetting.BoostType,
					Boost.DefaultBoost,
					Boost.TimeLeftAsReadable(),
					() =>
					{
						ItemDecorationManager.Use(ItemSetting, true);
						ParentPopup.ManualHide();
					});
				}
				else
				{
					ParentPopup.ManualHide();
				}
			}
		}
		protected GamePopupManager PopupManager => GameScene.ControllerSettings.PopupManager;
		/// <summary>
		/// Zenject method injection. The services stay null until it runs, and OnEnable and the
		/// click handlers depend on them.
		/// </summary>
		[Inject]
		public void Construct(ItemDecorationManager ItemDecorationManager, LocalizationManager LocalizationManager, PlayerStateManager PlayerStateManager, AnalyticsManager AnalyticsManager,
		StageManager StageManager, SoundManager SoundManager, GameScene GameScene)
		{
			this.ItemDecorationManager = ItemDecorationManager;
			this.LocalizationManager = LocalizationManager;
			this.PlayerStateManager = PlayerStateManager;
			this.AnalyticsManager = AnalyticsManager;
			this.StageManager = StageManager;
			this.SoundManager = SoundManager;
			this.GameScene = GameScene;
		}
	}
}
