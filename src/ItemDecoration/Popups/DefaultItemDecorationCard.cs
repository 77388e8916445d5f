/*
 * Card for the default decoration of one ItemType in the item store. While enabled, it follows the
 * equipped-item stream for that type and refreshes its layout on each change. The layout shows the
 * swap button when another item is equipped, and the equipped button and ribbon when the default
 * is in use. Clicking swaps back to the default, and first asks to end any active boost of the
 * matching type.
 */
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Sound;
using MelleVel.State.Elements;
using MelleVel.State;
using System;
using TMPro;
using UniRx;
using UnityEngine.UI;
using UnityEngine;
using Zenject;
namespace MelleVel.ItemDecoration.Popups{
	public class DefaultItemDecorationCard : BaseDecorationCard
	{
		public TextMeshProUGUI TextMessage;
		public GameObject ButtonEquipped;
		public GameObject ButtonSwap;
		public GameObject InUseRibbon;
		public ItemDecorationType ItemType;
		public ItemStorePopup ParentPopup => GetComponentInParent<ItemStorePopup>();
		protected ItemDecorationManager ItemDecorationManager;
		protected PlayerStateManager PlayerStateManager;
		protected SoundManager SoundManager;
		protected LocalizationManager LocalizationManager;
		protected MelleVel.Settings.GameSettingsManager GameSettingsManager;
		public void OnEnable()
		{
			// TakeUntilDisable ends the subscription when the object is disabled, so each OnEnable
			// starts one fresh subscription instead of stacking them; AddTo(this) also disposes it
			// when the card is destroyed.
			PlayerStateManager.State.ItemDecorationState.GetEquippedReactive(ItemType)
			.TakeUntilDisable(gameObject)
			.Subscribe(OnEquipedChanged).AddTo(this);
		}
		protected void OnEquipedChanged(string ID)
		{
			RefreshLayout();
		}
		protected override void RefreshLayoutInternal()
		{
			bool UsingDefault = PlayerStateManager.State.ItemDecorationState.IsUsingDefault(ItemType);
			ButtonSwap.gameObject.SetActive(!UsingDefault);
			ButtonEquipped.gameObject.SetActive(UsingDefault);
			InUseRibbon.gameObject.SetActive(UsingDefault);

			// For LED only, fills {multiplier} with the current Lights boost effect followed by
			// "x", so an effect of 2 becomes "2x". float.ToString uses the current culture, so 1.5
			// can read "1,5x". TextMessage may be unassigned, hence the null check.
			if (TextMessage != null && ItemType == ItemDecorationType.LED)
			{
				string message = LocalizationManager.Resolve("[#ItemDecoration.Message.DefaultLED]");
				float Multipler = CurrentLocationState.ActiveBoostWithMultiplyer(CurrentLocationState.GetBoost(BoostTypes.Lights)).BoosterEffect;
				string asReadableMultiplier = Multipler.ToString() + "x";
				message = message.Replace("{multiplier}", asReadableMultiplier);
				TextMessage.SetLocalText(message);
			}
		}
		public void OnEquipClicked()
		{
			var ItemBoostType = ItemDecorationManager.GetItemTypeFromItemBoostType(ItemType);
			var Boost = ItemDecorationManager.ItemDecorationState.GetBoostState(ItemBoostType);
			// Swap runs only inside the accept callback, and only after the boost of the matching
			// type has been cleared.
			if (Boost.IsActive)
			{
				ItemDecorationManager.ShowConfirmPopup(
				ItemBoostType,
				Boost.DefaultBoost,
				Boost.TimeLeftAsReadable(),
				() =>
				{
					ItemDecorationManager.ClearBoostState(ItemBoostType);
					Swap();
				});
			}
			else
			{
				Swap();
			}
		}
		protected void Swap()
		{
			SoundManager.TriggerEvent("Card/Rare");
			ItemDecorationManager.SwapDefault(ItemType);
		}
		public void OnCardClicked()
		{
			// Clicking while the default is already in use does nothing.
			if (!PlayerStateManager.State.ItemDecorationState.IsUsingDefault(ItemType))
			{
				OnEquipClicked();
			}
		}
		protected GrowLocationState CurrentLocationState => PlayerStateManager.CurrentLocationState;
		[Inject]
		public void Construct(ItemDecorationManager itemDecorationManager, PlayerStateManager playerStateManager, SoundManager soundManager,
		MelleVel.Settings.GameSettingsManager gameSettingsManager, LocalizationManager localizationManager)
		{
			ItemDecorationManager = itemDecorationManager;
			PlayerStateManager = playerStateManager;
			SoundManager = soundManager;
			LocalizationManager = localizationManager;
			GameSettingsManager = gameSettingsManager;
		}
	}
}
