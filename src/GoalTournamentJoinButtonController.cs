/*
 * Decides every frame whether the tournament entry button is shown, and with a badge or a
 * countdown, and on click opens one of three tournament popups. Update runs its checks in order.
 * The button is hidden when the component is inactive, a manager is not yet injected, or grow
 * goals are locked. It is also hidden when there is an active event the player has not joined and
 * cannot join. Otherwise an active event or an uncollected reward shows it with an optional badge,
 * and failing that, a tournament starting within 3600 seconds shows it with a countdown. Show and
 * Hide only toggle contentRoot, and Construct supplies the managers through Zenject.
 */
using System;
using UnityEngine;
using Zenject;
using TMPro;
using MelleVel.Settings;
using MelleVel.GoalTournament;
using MelleVel.Localization;
using MelleVel.Scenes.Game.Popups;
using MelleVel.GameTime;
using MelleVel.Extensions;
using MelleVel.GrowGoal;
using MelleVel.Scenes.Game;

public class GoalTournamentJoinButtonController : MonoBehaviour
{
    public GameObject contentRoot;
    public GameObject badgeRoot;
    public TextMeshProUGUI upcomingCountdownLabel;
    GameSettingsManager GameSettingsManager;
    GoalTournamentManager GoalTournamentManager;
    GrowGoalManager GrowGoalManager;
    GameScene GameScene;
    /// <summary>
    /// Picks the popup by priority: an uncollected reward wins over joining, and joining wins over
    /// viewing the running tournament. Nothing opens while any popup is already visible.
    /// </summary>
    public void OnButtonClicked()
    {
        if (GameScene.ControllerSettings.PopupManager.IsVisible)
            return;

        if (GoalTournamentManager.PlayerHasUncollectedReward)
        {
            GameScene.ControllerSettings.PopupManager.GoalTournamentCollectRewardsPopup.Show();
        }
        else if (!GoalTournamentManager.HasPlayerJoinedActiveEvent)
        {
            GameScene.ControllerSettings.PopupManager.GoalTournamentJoinPopup.Show();
        }
        else
        {
            GameScene.ControllerSettings.PopupManager.GoalTournamentActivePopup.Show();
        }
    }

    /// <summary>
    /// Each early return ends the frame's decision, so the order of these checks sets which rule
    /// wins.
    /// </summary>
    private void Update()
    {
        // Hide button if grow goals aren't unlocked or hasn't loaded yet
        if (!this.isActiveAndEnabled || GrowGoalManager == null || !GrowGoalManager.AreGrowGoalsUnlocked || GoalTournamentManager == null)
        {
            this.Hide();
            return;
        }

        // This runs before the active-or-reward branch, so an active event the player cannot join
        // hides the button even when a reward is uncollected.
        if (GoalTournamentManager.IsTournamentEventActive && !GoalTournamentManager.HasPlayerJoinedActiveEvent &&
            !GoalTournamentManager.ActiveTournamentEvent.CanJoin(this.GameSettingsManager))
        {
            this.Hide();
            return;
        }

        // Is there an active or uncollected reward?
        if (GoalTournamentManager.IsTournamentEventActive || GoalTournamentManager.PlayerHasUncollectedReward)
        {
            Show();
            // The badge appears when the player has not joined the active event or has a reward to
            // collect. For example, a joined player with nothing to collect sees no badge.
            badgeRoot.SetActive(!GoalTournamentManager.HasPlayerJoinedActiveEvent || GoalTournamentManager.PlayerHasUncollectedReward);
            upcomingCountdownLabel.enabled = false;
            return;
        }

        // Show countdown to next tournament
        var NextTournament = GoalTournamentManager.NextTournamentEvent;
        // The countdown shows only when StartsWithin reports the next event starting within 3600
        // seconds, and the button is hidden otherwise.
        if (NextTournament != null && NextTournament.StartsWithin(3600))
        {
            Show();
            badgeRoot.SetActive(false);
            upcomingCountdownLabel.enabled = true;
            // The remaining time is in seconds. For example, StartTime 10000 and Time 9100 give
            // 900 seconds, which ToDigitalString formats.
            long remaining = NextTournament.StartTime - TimeManager.Time;
            upcomingCountdownLabel.SetLocalText(TimeSpan.FromSeconds(remaining).ToDigitalString());
        }
        else
        {
            Hide();
        }
    }

    /// <summary>
    /// Compares activeInHierarchy so SetActive is skipped when contentRoot already has the wanted
    /// state. A null contentRoot makes both Show and Hide do nothing.
    /// </summary>
    void Show()
    {
        if (this.contentRoot != null && this.contentRoot.activeInHierarchy == false)
        {
            this.contentRoot.SetActive(true);
        }
    }

    void Hide()
    {
        if (this.contentRoot != null && this.contentRoot.activeInHierarchy == true)
        {
            this.contentRoot.SetActive(false);
        }
    }


    /// <summary>
    /// Zenject calls this with the managers, and until it runs Update treats the null managers as a
    /// reason to hide.
    /// </summary>
    [Inject]
    public void Construct(GameSettingsManager gameSettingsManager, GoalTournamentManager goalTournamentManager, GameScene gameScene, GrowGoalManager growGoalManager)
    {
        GameSettingsManager = gameSettingsManager;
        GoalTournamentManager = goalTournamentManager;
        GameScene = gameScene;
        GrowGoalManager = growGoalManager;
    }
}
