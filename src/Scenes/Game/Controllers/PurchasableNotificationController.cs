/*
 * Drives two notification badges from player money, cash, news, achievement, tutorial and
 * free-crate state. OnEnable subscribes to the reactive sources, and each change runs Refresh,
 * which recomputes both badges from current values. The planting price setters also run Refresh.
 * The card badge lights when any of five conditions holds. The planting badge compares money
 * against the cheapest known plot upgrade price, which arrives one plot at a time through
 * OnPlantingPriceChanged. Card thresholds are stored without a refresh, so
 * RefreshCardsNotifications re-evaluates after them.
 */
using System.Linq;
using MelleVel.Achievement;
using MelleVel.DataTypes;
using MelleVel.Location;
using MelleVel.Scenes.Game.Elements.Base;
using MelleVel.Settings;
using MelleVel.State;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

namespace MelleVel.Scenes.Game.Controllers
{
  public class PurchasableNotificationController : BaseGameSceneComponent
  {
    public Image CardUpdateNotification;
    public Image PlantingUpdateNotification;

    protected GameScene GameScene;
    protected AchievementManager AchievementManager;
    protected PlayerStateManager PlayerStateManager;
    protected GameSettingsManager GameSettingsManager;
    protected LocationManager LocationManager;

    /// <summary>
    /// Zero means no price is known yet: Refresh treats a zero card threshold as never met, and a
    /// planting threshold below 1 hides the planting badge.
    /// </summary>
    protected Currency PlantingLeastValue = 0;
    protected Currency CoinCardLeastValue = 0;
    protected Currency CashCardLeastValue = 0;
    protected Currency GemCardLeastValue = 0;

    /// <summary>
    /// Latest upgrade price per plot index, kept so the cheapest one across all plots can be
    /// recomputed whenever a single plot's price changes.
    /// </summary>
    protected System.Collections.Generic.Dictionary<int, Currency> PlantingPrices = new System.Collections.Generic.Dictionary<int, Currency>();

    
    /// <summary>
    /// Subscriptions end on disable through TakeUntilDisable, and AddTo also ties them to this
    /// component. Achievement and tutorial streams are watched only when not visiting, and the
    /// tutorial stream only if the tutorial is already active at enable time.
    /// </summary>
    public void OnEnable()
    {
      PlayerStateManager.CurrentLocationState.Money.TakeUntilDisable(gameObject).Subscribe(OnMoneyChanged).AddTo(this);
      PlayerStateManager.CurrentLocationState.Cash.TakeUntilDisable(gameObject).Subscribe(OnSeedChanged).AddTo(this);
      
      GameScene.ControllerSettings.NewsController.IsUnread.TakeUntilDisable(gameObject).Subscribe(OnNewsUnreadChanged).AddTo(this);
      
      if(!LocationManager.IsVisiting)
      {
        AchievementManager.AchievementTierAchieved.TakeUntilDisable(gameObject).Subscribe(OnAchievementTierAchieved).AddTo(this);

        if(PlayerStateManager.CurrentLocationState.IsTutorialActive)
          PlayerStateManager.CurrentLocationState.IsTutorialActiveRx.TakeUntilDisable(gameObject).Subscribe(OnChangeTutorialActive).AddTo(this);
      }
    }

    protected void OnChangeTutorialActive(bool Active)
    {
      Refresh();
    }
    
    protected void OnAchievementTierAchieved(int ClaimableCount)
    {
      Refresh();
    }

    protected void OnNewsUnreadChanged(bool IsUnread)
    {
      Refresh();
    }
    
    protected void OnMoneyChanged(Currency money)
    {
    	Refresh();
    }
    
    protected void OnSeedChanged(Currency seed)
    {
      Refresh();
    }

    public void SetPlantingLeastValue(Currency price)
    {
      PlantingLeastValue = price;
      Refresh();
    }
    
    public void RefreshCardsNotifications()
    {
      Refresh();
    }

    public void SetLeastCoinCard(Currency Coins)
    {
      CoinCardLeastValue = Coins;
    }

    public void SetLeastCashCard(Currency Cash)
    {
      CashCardLeastValue = Cash;
    }
    public void Refresh()
    {
      // Slots are 0 coin card affordable, 1 cash card affordable, 2 unread news, 3 claimable
      // achievement tier and 4 free crate ready; news, achievements and crate stay off during the
      // tutorial.
      bool[] NotificationStates = new bool[5];
      if (CoinCardLeastValue > 0 && PlayerStateManager.CurrentLocationState.Money.Value >= CoinCardLeastValue)
      {
        NotificationStates[0] = true;
      }

      if (CashCardLeastValue > 0 && PlayerStateManager.CurrentLocationState.Cash.Value >= CashCardLeastValue)
      {
        NotificationStates[1] = true;
      }

      if (GameScene.ControllerSettings.NewsController.IsUnread.Value && !PlayerStateManager.CurrentLocationState.IsTutorialActive)
      {
        NotificationStates[2] = true;
      }

      if (!LocationManager.IsVisiting && AchievementManager.AchievementTierAchieved.Value > 0 && !PlayerStateManager.CurrentLocationState.IsTutorialActive)
      {
        NotificationStates[3] = true;
      }

      // Besides the feature flag and not visiting, the crate counts as ready only when its
      // cooldown has a value below one and it is claimable.
      if (!LocationManager.IsVisiting && GameSettingsManager.Setting.Defaults.FreeCrateCardEnabled
                                      && PlayerStateManager.State.FreeCrateCoolDownTimeLeft.HasValue
                                      && PlayerStateManager.State.FreeCrateCoolDownTimeLeft.Value < 1 &&
                                      PlayerStateManager.State.FreeCrateClaimable && !PlayerStateManager.CurrentLocationState.IsTutorialActive)
      {
        NotificationStates[4] = true;
      }


      // True as soon as any one slot is set.
      bool HasUpdates = NotificationStates.Where(x => x).Count() > 0;
      CardUpdateNotification.gameObject.SetActive(HasUpdates);

      if (PlantingLeastValue < 1)
      {
        PlantingUpdateNotification.gameObject.SetActive(false);
        return;
      }

      // Example: with a cheapest plot price of 80, money of 100 shows the badge unless the
      // Planting interface is open or the planting button's Button component is disabled, while
      // money of 60 hides it.
      if (PlayerStateManager.CurrentLocationState.Money.Value >= PlantingLeastValue)
      {
        if (GameScene.GameInterface.Value != GameInterfaceType.Planting &&
            GameScene.LayoutReferences.PlantingButton.GetComponent<Button>().enabled)
        {
          PlantingUpdateNotification.gameObject.SetActive(true);
        }
      }
      else
      {
        PlantingUpdateNotification.gameObject.SetActive(false);
      }
    }

    public void OnPlantingPriceChanged(int PlotIndex, Currency UpgradePrice)
    {
      // Stores or overwrites this plot's price, then scans all stored prices for the smallest.
      if (!PlantingPrices.ContainsKey(PlotIndex))
        PlantingPrices.Add(PlotIndex, UpgradePrice);
      else
        PlantingPrices[PlotIndex] = UpgradePrice;

      Currency LeastPrice = 0;
      foreach (var Price in PlantingPrices)
      {
        if (LeastPrice == 0)
          LeastPrice = Price.Value;
        else if (LeastPrice > Price.Value)
          LeastPrice = Price.Value;
      }
      // Example: plot 0 at 120 and plot 1 at 80 give 80, which is passed on and triggers Refresh;
      // if the scan ends at zero, the previous planting threshold is kept.
      if (LeastPrice > 0)
      {
        SetPlantingLeastValue(LeastPrice);
      }
    }

    /// <summary>
    /// Zenject fills the managers here; OnEnable and Refresh dereference them, so they need to be
    /// set before the component is enabled.
    /// </summary>
    [Inject]
    public void Construct(PlayerStateManager playerStateManager, GameScene gameScene, AchievementManager achievementManager
    , GameSettingsManager gameSettingsManager
    , LocationManager locationManager)
    {
      PlayerStateManager = playerStateManager;
      GameScene = gameScene;
      AchievementManager = achievementManager;
      GameSettingsManager = gameSettingsManager;
      LocationManager = locationManager;
    }
  }
}
