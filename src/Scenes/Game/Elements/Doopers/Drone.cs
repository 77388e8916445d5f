/*
 * Flies a tappable drone across the visible part of the screen and pays a reward on each tap. A
 * caller passes a setting and a persisted state to Show, which stores them and calls the virtual
 * ShowInternal. ShowInternal builds a random edge-to-edge path, runs a DOTween sequence that moves
 * FakePosition and ends in Stop, and registers the drone as the controller's active drone.
 * Interact turns a press into GiveReward plus tap counters, and the three virtual GiveReward
 * overloads pick, scale and hand out the reward, so a subclass can replace a single step. OnEnable
 * reads the injected GameScene, so Construct has to have run first.
 */
using DG.Tweening;
using MelleVel.Achievement;
using MelleVel.Common.Interfaces;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.Scenes.Game.Elements.Base;
using MelleVel.Scenes.Game.Elements.Doopers.Settings;
using MelleVel.Scenes.Game.Elements.Doopers.States;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Sound;
using MelleVel.State;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Elements.Doopers
{
    public class Drone : MonoBehaviour, IInteractable, IInteractablePriority
    {
        /// <summary>
        /// Fallback ID returned by DroneIDTransformed when DroneID is null or empty;
        /// DroneSetting.IsDefault also compares setting IDs against it.
        /// </summary>
        public static readonly string DefaultDroneID = "Default";

        public string DroneID;

        public GameObject Container;

        public BaseFake3D DroneGameObject;

        public bool Flip;

        /// <summary>
        /// Cache filled on the first read of ObjectRenderers.
        /// </summary>
        protected GameObject[] mObjectRenderers;

        protected DroneSetting DroneSetting;

        protected DroneState DroneState;

        protected Sequence MoveSequence;

        /// <summary>
        /// Set on the first tap of the current flight and reset by ShowInternal, so UniqueTaps
        /// grows at most once per flight.
        /// </summary>
        protected bool Tapped;

        /// <summary>
        /// World-space screen corners, computed on first use and then kept.
        /// </summary>
        protected Vector2? mTopRight;

        protected Vector2? mBottomLeft;

        protected GameSettingsManager GameSettingsManager;
       
        protected AchievementManager AchievementManager;

        protected PlayerStateManager PlayerStateManager;

        protected SoundManager SoundManager;

        protected GameScene GameScene;

        public bool DisableUIWhenClicked
        {
            get
            {
                return true;
            }
        }

        public int Priority
        {
            get
            {
                return 50;
            }
        }

        public bool DoesSkipOtherInteractable
        {
            get
            {
                return true;
            }
        }

        public virtual string DroneIDTransformed
        {
            get
            {
                if (string.IsNullOrEmpty(DroneID))
                {
                    return DefaultDroneID;
                }

                return DroneID;
            }
        }

        /// <summary>
        /// Interface modes in which the drone is visible and its flight runs. A new list is built
        /// on every read, and subclasses can narrow it.
        /// </summary>
        public virtual List<GameInterfaceType> GameModes
        {
            get
            {
                return new List<GameInterfaceType>() { GameInterfaceType.Planting, GameInterfaceType.Gameplay };
            }
        }

        /// <summary>
        /// Collects the fake shadow plus each direct child of DroneGameObject, not deeper
        /// descendants, on first read and then reuses the array, so children added later are not
        /// included.
        /// </summary>
        public GameObject[] ObjectRenderers
        {
            get
            {
                if (mObjectRenderers == null)
                {
                    var renderers = new List<GameObject>();
                    renderers.Add(DroneGameObject.FakeShadow.gameObject);

                    foreach (Transform Child in DroneGameObject.transform)
                    {
                        renderers.Add(Child.gameObject);
                    }

                    mObjectRenderers = renderers.ToArray();
                }

                return mObjectRenderers;
            }
        }

        public virtual void OnEnable()
        {
            // The subscription ends when the drone is disabled, so re-enabling does not stack
            // handlers.
            GameScene.GameInterface.TakeUntilDisable(gameObject).Subscribe(OnGameInterfaceChanged).AddTo(this);
        }

        /// <summary>
        /// Shows or hides the renderers for the new mode and pauses or resumes the running flight,
        /// so the drone freezes in place while hidden instead of finishing its path unseen.
        /// </summary>
        public virtual void OnGameInterfaceChanged(GameInterfaceType GameMode)
        {
            var IsEnabled = GameModes.Contains(GameMode);
            ObjectRenderers.SetActiveOptimized(IsEnabled);

            if (MoveSequence != null)
            {
                if (!IsEnabled)
                {
                    MoveSequence.Pause();
                }
                else
                {
                    MoveSequence.Play();
                }
            }
        }

        /// <summary>
        /// A null setting or state makes this return with no effect. Otherwise both are kept in
        /// fields, which GiveReward and subclass properties read later, before ShowInternal runs.
        /// </summary>
        public void Show(DroneSetting DroneSetting, DroneState DroneState)
        {
            if (DroneSetting == null)
            {
                return;
            }

            if (DroneState == null)
            {
                return;
            }

            this.DroneSetting = DroneSetting;
            this.DroneState = DroneState;

            ShowInternal(this.DroneSetting, this.DroneState);
        }

        public virtual void ShowInternal(DroneSetting DroneSetting, DroneState DroneState)
        {
            var Path = GeneratePath();

            // Any earlier flight is completed and dropped so two sequences never drive
            // FakePosition at once. Its Stop callback runs before the drone is shown again.
            StopMovement();
            gameObject.SetActiveOptimized(true);
            DroneGameObject.FakePosition = Path.Item1;

            // With Flip set, a drone moving right (start x below end x) is turned 180 degrees
            // around Y, and a drone moving left is set back to 0.
            if (Flip)
            {
                var DronePositionX = Path.Item1.x;
                var DronePositionEndX = Path.Item2.x;
                var DroneAngle = DronePositionX < DronePositionEndX ? 180 : 0;
                DroneGameObject.transform.localRotation = Quaternion.Euler(new Vector3(0f, DroneAngle, 0f));
            }

            // Moves FakePosition linearly from start to end over 0.45 seconds per world unit, so a
            // 20-unit path lasts 9 seconds. The timeScale set below divides that by
            // SpeedMultiplier, so a multiplier of 2 gives 4.5 seconds. The appended Stop hides the
            // drone when the path ends.
            MoveSequence = DOTween.Sequence().Append(DOTween.To(() =>
            {
                return DroneGameObject.FakePosition;
            },
            (Vector3 v) =>
            {
                DroneGameObject.FakePosition = v;
            }, Path.Item2, 0.45f * Vector3.Distance(Path.Item1, Path.Item2)).SetEase(Ease.Linear)).AppendCallback(Stop);

            MoveSequence.timeScale = DroneSetting.SpeedMultiplier;
            MoveSequence.Play();

            // Starts the flight sound and marks this drone as active; Stop undoes both.
            GameScene.ControllerSettings.DoopersController.PlayDroneSound();
            GameScene.ControllerSettings.DoopersController.ActiveDrone = this;

            // Views counts flights, not taps.
            DroneState.Views++;
            Tapped = false;
        }

        /// <summary>
        /// Kill(true) completes the sequence before discarding it, and the field is cleared so a
        /// later call does nothing.
        /// </summary>
        protected void StopMovement()
        {
            if (MoveSequence != null)
            {
                MoveSequence.Kill(true);
                MoveSequence = null;
            }
        }

        /// <summary>
        /// Ends a flight, either from the sequence's final callback or from a caller. It silences
        /// the sound, drops the tween, deactivates the drone and clears the controller's active
        /// drone.
        /// </summary>
        public void Stop()
        {
            GameScene.ControllerSettings.DoopersController.StopDroneSound();

            StopMovement();
            gameObject.SetActiveOptimized(false);

            GameScene.ControllerSettings.DoopersController.ActiveDrone = null;
        }

        public void Clicked(GameInterfaceType GameMode)
        {

        }

        /// <summary>
        /// Only the down phase counts, and only in Gameplay or Planting; this fixed pair is checked
        /// here rather than GameModes. Each accepted press pays a reward, plays the tap sound and
        /// raises the location, achievement and drone tap counters.
        /// </summary>
        public void Interact(InputStates InputState, GameInterfaceType GameMode)
        {
            if (GameMode != GameInterfaceType.Gameplay && GameMode != GameInterfaceType.Planting)
            {
                return;
            }

            if (InputState != InputStates.Down)
            {
                return;
            }

            GiveReward();

            SoundManager.TriggerEvent("OnDroneTapped");

            CurrentLocationState.TotalDroneTaps++;

            AchievementManager.Processor.OnDroneTap();

            DroneState.TapCount++;

            if (!Tapped)
            {
                DroneState.UniqueTaps++;
                Tapped = true;
            }
        }

        /// <summary>
        /// Draws one item from the Default reward pool of the stored setting. A missing setting or
        /// an empty draw gives nothing.
        /// </summary>
        protected virtual void GiveReward()
        {
            if (DroneSetting == null)
            {
                return;
            }

            var Result = DroneSetting.GetRewards(RewardCategory.Default).GetChanceItemByStack();
            if (Result != null && Result.Item != null)
            {
                GiveReward(Result.Item);
            }
        }

        /// <summary>
        /// Rolls a float between MinReward and MaxReward. For Coins the roll multiplies the
        /// location's profit per second, and for Cash it multiplies the cash from the last harvest;
        /// either result is raised to Default if lower, and other types keep the raw roll. Example:
        /// a roll of 45 with a profit of 10 per second gives 450, but with Default 500 the payout
        /// is 500.
        /// </summary>
        protected virtual void GiveReward(DroneRewardSetting Item)
        {
            var Location = CurrentLocationState;
            var ItemLocal = Item;
            var Reward = (Currency)UnityEngine.Random.Range(Item.MinReward, Item.MaxReward);

            switch (Item.RewardType)
            {
                case RewardType.Coins:
                    Reward = Location.ProfitPerSecond * Reward;

                    if (Reward < ItemLocal.Default)
                    {
                        Reward = ItemLocal.Default;
                    }

                    break;
                case RewardType.Cash:
                    Reward = Location.CashFromLastHarvest * Reward;

                    if (Reward < ItemLocal.Default)
                    {
                        Reward = ItemLocal.Default;
                    }

                    break;
            }

            GiveReward(Item, Item.RewardType, Reward);
        }

        /// <summary>
        /// Final step: the controller spawns the reward at the drone's world position. Subclasses
        /// override this to replace the payout.
        /// </summary>
        protected virtual void GiveReward(DroneRewardSetting Item, RewardType RewardType, Currency RewardValue)
        {
            GameScene.ControllerSettings.DoopersController.GiveReward(DroneGameObject.transform.position, RewardType, RewardValue);
        }

        /// <summary>
        /// World point at the right screen edge and three quarters of the screen height, so the top
        /// quarter is left out of the random height range.
        /// </summary>
        protected Vector2 TopRight
        {
            get
            {
                if (!mTopRight.HasValue)
                {
                    mTopRight = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth, Camera.main.pixelHeight * 0.75f, Camera.main.nearClipPlane));
                }

                return mTopRight.Value;
            }
        }

        protected Vector2 BottomLeft
        {
            get
            {
                if (!mBottomLeft.HasValue)
                {
                    mBottomLeft = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, Camera.main.nearClipPlane));
                }

                return mBottomLeft.Value;
            }
        }

        /// <summary>
        /// Picks a direction at even odds, starting one unit beyond one screen edge and ending one
        /// unit beyond the other, so the drone enters and leaves off-screen. Start and end heights
        /// are rolled independently between the bottom and the three-quarter line and then lowered
        /// by 2 units, so paths can slope; z is fixed at 3.
        /// </summary>
        protected Tuple<Vector3, Vector3> GeneratePath()
        {
            var PositionX = BottomLeft.x - 1f;
            var PositionEndX = TopRight.x + 1f;

            if (UnityEngine.Random.Range(0, 2) == 1)
            {
                PositionX = TopRight.x + 1f;
                PositionEndX = BottomLeft.x - 1f;
            }

            var PositionY = UnityEngine.Random.Range(TopRight.y, BottomLeft.y) - 2f;
            var PositionEndY = UnityEngine.Random.Range(TopRight.y, BottomLeft.y) - 2f;

            return new Tuple<Vector3, Vector3>(new Vector3(PositionX, PositionY, 3), new Vector3(PositionEndX, PositionEndY, 3));
        }

        /// <summary>
        /// Overriding this allows you to carry out special handling in specific drone scenarios.
        /// </summary>
        public virtual bool Validate(DroneSetting Setting)
        {
            return true;
        }

        protected LocationGameSettings CurrentLocationSetting
        {
            get
            {
                return GameSettingsManager.CurrentLocationSettings;
            }
        }

        protected GrowLocationState CurrentLocationState
        {
            get
            {
                return PlayerStateManager.CurrentLocationState;
            }
        }

        /// <summary>
        /// Zenject supplies the managers and the scene here, and every member that reads them
        /// depends on this having run.
        /// </summary>
        [Inject]
        public void Construct(GameSettingsManager gameSettingsManager, PlayerStateManager playerStateManager, AchievementManager achievementManager, SoundManager soundManager, GameScene gameScene)
        {
            GameSettingsManager = gameSettingsManager;
            AchievementManager = achievementManager;
            PlayerStateManager = playerStateManager;
            SoundManager = soundManager;
            GameScene = gameScene;
        }
    }
}
