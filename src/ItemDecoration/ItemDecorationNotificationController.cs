/*
 * Lights a badge when decoration items are worth checking. It raises the shared
 * HasUpdatedNotification flag when the currency balance reaches the price of the cheapest item and
 * the item store popup is closed. The badge mirrors that flag, which the manager also raises when
 * a cooldown ends.
 */
using System.Linq;
using MelleVel.DataTypes;
using MelleVel.Scenes.Game;
using MelleVel.State;
using UniRx;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using MelleVel.Extensions;
using MelleVel.ItemDecoration.Elements;

namespace MelleVel.ItemDecoration
{
	public class ItemDecorationNotificationController : MonoBehaviour
	{
		protected ItemDecorationManager ItemDecorationManager;
		protected GameScene GameScene;
		protected PlayerStateManager PlayerStateManager;
		public Image NotificationBadge;
		protected Currency LastGoldBarBalanceProcessed = 0;
		
		public void OnEnable()
		{
			// The balance subscription is disposed only when this object is destroyed, so an enable
			// after a disable adds another subscription.
			PlayerStateManager.State.Metacurrency.Subscribe(OnGoldBarBalanceChanged).AddTo(this);
			// The badge subscription ends on disable and is made again on enable.
			ItemDecorationManager.ItemDecorationState.HasUpdatedNotification.TakeUntilDisable(gameObject).Subscribe(HasUpdatedNotificationChanged).AddTo(this);
		}
		
		protected void OnGoldBarBalanceChanged(Currency Amount)
		{
			// Repeated notifications of the same balance are skipped, so the flag is raised here
			// only on a real balance change.
			if (LastGoldBarBalanceProcessed == Amount)
			{
				return;
			}
			LastGoldBarBalanceProcessed = Amount;

			if (ItemDecorationManager.ItemCollectionSetting != null)
			{
				// Example: with the cheapest item at 50 gold bars, a balance of 60 sets the flag
				// and a balance of 40 leaves it unchanged; the flag is never cleared here.
				var cheapestItem = ItemDecorationManager.ItemCollectionSetting.OrderBy(x => x.GoldBars).FirstOrDefault();
				if (cheapestItem != null &&
				    Amount >= cheapestItem.GoldBars && !ItemDecorationManager.ItemStorePopupVisible)
				{
					ItemDecorationManager.ItemDecorationState.HasUpdatedNotification.Value = true;
				}
			}
		}

		protected void HasUpdatedNotificationChanged(bool Status)
		{
			NotificationBadge.gameObject.SetActiveOptimized(Status);
		}
		
		[Inject]
		public void Construct(GameScene gameScene, ItemDecorationManager itemDecorationManager, PlayerStateManager playerStateManager)
		{
			GameScene = gameScene;
			PlayerStateManager = playerStateManager;
			ItemDecorationManager = itemDecorationManager;
		}
	}
}
