/*
 * Shows the friends boost bonus as a percentage, along with a countdown for the boost's remaining
 * time. On enable it fills the localized bonus text once. It then subscribes to the boost's time
 * left, sampled through SampleAsTimer, and each value switches between the active and inactive
 * timer containers.
 */
using System;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.State.Elements;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Controllers
{
  public class SalariesController : MonoBehaviour
  {
    public TextMeshProUGUI BonusText;
    public TextMeshProUGUI TimeLeft;

    /// <summary>
    /// Container that is enabled if timer is active. Otherwise container will be disabled and inactive timer container enabled
    /// </summary>
    public GameObject ActiveTimerContainer;
    public GameObject InactiveTimerContainer;

    protected PlayerStateManager PlayerStateManager;
    protected GameSettingsManager GameSettingsManager;
    protected LocalizationManager LocalizationManager;

    public void OnEnable()
    {
      // Example: a multiplier of 0.25 becomes 25 after scaling and rounding, giving "25%"; the
      // current text is resolved as a localization key before {bonus} is replaced.
      var BonusInPercent = Mathf.RoundToInt(GameSettingsManager.Setting.Defaults.FriendsPerBoostMultiplier * 100) + "%";
      BonusText.SetLocalText(LocalizationManager.Resolve(BonusText.text).Replace("{bonus}", BonusInPercent));

      CurrentLocationState.GetBoost(BoostTypes.Friends).TimeLeftReactive
        .TakeUntilDisable(gameObject)
        .SampleAsTimer().Subscribe(OnSalariesTimePassChanged).AddTo(this);
    }

    public void OnSalariesTimePassChanged(double mTimeLeft)
    {
      // A positive value shows the formatted time and the active container only, e.g. 3725 seconds
      // passed as a span of 1 h 2 min 5 s; zero or less shows only the inactive container.
      if (mTimeLeft > 0)
      {
        var Time = TimeSpan.FromSeconds(mTimeLeft).ToReadableString(true);
        TimeLeft.SetLocalText(Time);
        
        // The activeInHierarchy checks skip SetActive when the container is already in the wanted
        // state.
        if(!ActiveTimerContainer.activeInHierarchy)
        {
          ActiveTimerContainer.SetActive(true);
        }

        if (InactiveTimerContainer.activeInHierarchy)
        {
          InactiveTimerContainer.SetActive(false);
        }
      }
      else
      {
        if(ActiveTimerContainer.activeInHierarchy)
        {
          ActiveTimerContainer.SetActive(false);
        }

        if (!InactiveTimerContainer.activeInHierarchy)
        {
          InactiveTimerContainer.SetActive(true);
        }
      }
    }

    protected GrowLocationState CurrentLocationState { get { return PlayerStateManager.CurrentLocationState; } }

    [Inject]
    public void Construct(PlayerStateManager playerStateManager, GameSettingsManager gameSettingsManager, LocalizationManager localizationManager)
    {
      PlayerStateManager = playerStateManager;
      GameSettingsManager = gameSettingsManager;
      LocalizationManager = localizationManager;
    }
  }
}
