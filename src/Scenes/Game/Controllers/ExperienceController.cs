/*
 * Shows the player's level number, localized level name and an XP progress bar. It listens to the
 * experience value and levels the player up once the next level's threshold is reached. On
 * level-up it resets experience, advances PlayerLevel, reloads the next level, refreshes the UI,
 * and notifies achievements, the toast, analytics and saving. Awake publishes the component as the
 * static Instance.
 */
using ModestTree;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine.UI;
using Zenject;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.Scenes.Game.Elements.Base;
using UnityEngine;
using MelleVel.Scenes.Game.LevelUpToast;
using MelleVel.Settings.Elements;
using MelleVel.Achievement;
using MelleVel.Persisting;
using MelleVel.DataTypes;
using DG.Tweening;
using MelleVel.Localization;

namespace MelleVel.Scenes.Game.Controllers
{
	public class ExperienceController : BaseGameSceneComponent
	{
		public TextMeshProUGUI LevelNumber;
		public TextMeshProUGUI LevelName;
		public Image ProgressBar;
		public ExperienceSetting NextLevel;
		public LevelUpToastManager LevelUpToastManager;

		public static ExperienceController Instance { get; protected set; }

		public ExperienceSetting CurrentLevel
		{
			get
			{
				return PlayerStateManager.State.CurrentXPLevel;
			}
		}

		private void Awake()
		{
			Instance = this;
		}

		public void OnEnable()
		{
			LoadLevels();
			PlayerStateManager.State.Experience.TakeUntilDisable(gameObject).Subscribe(OnExperienceChanged).AddTo(this);
			DisplayUI(CurrentLevel.Level);
		}

		/// <summary>
		/// Example: with a threshold of 200 and experience 50, the bar tweens to 0.25 over 0.2
		/// seconds. At 200 or more the player levels up, experience is set to 0 and any surplus is
		/// dropped. A null NextLevel means there is no higher level, so the bar is shown full.
		/// </summary>
		public void OnExperienceChanged(int experience)
		{
			if (NextLevel == null)
			{
				ProgressBar.fillAmount = 1;
				return;
			}

			if (experience >= NextLevel.Experience)
			{
				experience = 0;
				PlayerStateManager.State.Experience.Value = 0;
				PlayerStateManager.State.PlayerLevel = NextLevel.Level;
				LoadLevels();
				DisplayUI(CurrentLevel.Level);
				AchievementManager.Processor.OnLevelUp();
				OnTriggerLevelUp();
				AnalyticsManager.OnPlayerLevelUp(CurrentLevel.Level);
				// Stops a running fill tween so it cannot overwrite the reset to 0.
				DOTween.Kill("XP-Progress");
				ProgressBar.fillAmount = 0;
				PlayerStateManager.PlayerStateSaveManager.OnEvent(SaveMajorEvents.PlayerLevelUp);
			}
			else
			{
				// Killing the previous tween by its id stops overlapping fills when experience
				// changes quickly.
				DOTween.Kill("XP-Progress");
				var progress = (Currency)((float)experience / NextLevel.Experience);
				ProgressBar.DOFillAmount(progress.ToFloat(), 0.2f).SetId("XP-Progress");
			}
		}

		public void LoadLevels()
		{
			// Takes the first setting in collection order whose Level exceeds the current one. It
			// is null at the top level.
			NextLevel = GameSettingsManager.Setting.ExperienceSettingCollection.Where(x => x.Level > CurrentLevel.Level).FirstOrDefault();
		}

		public void DisplayUI(int Level)
		{
			LevelNumber.SetLocalText(Level.ToString());
			// The name is a localization key built from the number, for example level 5 gives
			// "[#Names.XP.5]".
			LevelName.SetLocalText($"[#Names.XP.{Level.ToString()}]");
		}

		protected void OnTriggerLevelUp()
		{
			LevelUpToastManager.ShowXP(CurrentLevel);
		}

		#region Injections

		private PlayerStateManager PlayerStateManager;
		private GameSettingsManager GameSettingsManager;
		private AnalyticsManager AnalyticsManager;
		protected AchievementManager AchievementManager;

		[Inject]
		public void Construct(
			PlayerStateManager playerStateManager,
			GameSettingsManager gameSettingsManager,
			AnalyticsManager analyticsManager,
			AchievementManager achievementManager
		)
		{
			PlayerStateManager = playerStateManager;
			GameSettingsManager = gameSettingsManager;
			AnalyticsManager = analyticsManager;
			AchievementManager = achievementManager;
		}

		#endregion
	}
}
