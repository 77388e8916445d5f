/*
 * Controls the sofa prop that opens the friends popup. From season, plots in use, active boosts
 * and tutorial state, it decides whether the sofa can be used and mirrors that into its collider,
 * the friends button and a reactive IsInteractive flag. On enable it refreshes, hides the
 * highlights and the active container, and subscribes to the friends boost time left and the gift
 * count until the object is disabled. It also starts a looping highlight pulse that OnDisable
 * kills. Construct must run before OnEnable reads any state.
 */
using DG.Tweening;
using MelleVel.Common.Interfaces;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.Scenes.Game;
using MelleVel.Settings;
using MelleVel.State;
using MelleVel.State.Elements;
using System;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Elements
{
    public class SofaComponent : MonoBehaviour, IInteractable
    {
        public GameObject ActiveContainer;
        public BoxCollider2D BoxCollider;
        public Transform Highlight;
        public GameObject[] Highlights;
        public Transform Shadow;
        public GameObject GiftIcon;
        public TextMeshPro GiftCountText;
        public Collider2D Collider;

        public bool DisableUIWhenClicked
        {
            get { return false; }
        }

        public GameObject FriendsButton
        {
            get
            {
                return GameScene.LayoutReferences.FriendsButton;
            }
        }

        /// <summary>
        /// Computed on first read and cached for good. It is false when the player's start version
        /// is at or above the configured hide version; if either version is null, the button stays
        /// active.
        /// </summary>
        protected bool? mFriendsButtonActive;
        protected bool FriendsButtonActive
        {
            get
            {
                if (!mFriendsButtonActive.HasValue)
                {
                    var hideOnVersion = CurrentLocationSetting.Defaults.HideFriendsButtonOnVersion.TryParseVersion();
                    if (PlayerStateManager.StartVersion != null && hideOnVersion != null && PlayerStateManager.StartVersion >= hideOnVersion)
                    {
                        mFriendsButtonActive = false;
                    }
                }

                if (!mFriendsButtonActive.HasValue)
                {
                    mFriendsButtonActive = true;
                }

                return mFriendsButtonActive.Value;
            }
        }

        /// <summary>
        /// Write-only; switches every highlight object together.
        /// </summary>
        protected bool HighlightStatus
        {
            set
            {
                for (var i = 0; i < Highlights.Length; i++)
                {
                    Highlights[i].SetActive(value);
                }
            }
        }

        /// <summary>
        /// Created lazily on first access, so Refresh and subscribers share one instance.
        /// </summary>
        protected ReactiveProperty<bool> mIsInteractive;
        public ReactiveProperty<bool> IsInteractive
        {
            get
            {
                if (mIsInteractive == null)
                {
                    mIsInteractive = new ReactiveProperty<bool>();
                }
                return mIsInteractive;
            }
        }

        /// <summary>
        /// Usable from season 1 on, or earlier once plots in use reach the configured threshold. It
        /// also requires that neither the music nor the turntable boost is active and no tutorial
        /// is running. Example: season 0 with 3 plots in use and a threshold of 4 gives false.
        /// </summary>
        public bool CanInteract
        {
            get
            {
                return (CurrentLocationState.Season >= 1 || CurrentLocationState.PlotsInUseCount >= CurrentLocationSetting.Defaults.PlotsInUseForFacebook)
                    && !CurrentLocationState.GetBoost(BoostTypes.Music).IsActive
                    && !CurrentLocationState.GetBoost(BoostTypes.Turntable).IsActive
                    && !CurrentLocationState.IsTutorialActive;
            }
        }

        /// <summary>
        /// Writes IsInteractive only when the value changed, so equal values raise no write.
        /// </summary>
        public void Refresh()
        {
            Collider.gameObject.SetActive(CanInteract);
            FriendsButton.SetActiveOptimized(CanInteract && FriendsButtonActive);

            if (IsInteractive.Value != CanInteract)
            {
                IsInteractive.Value = CanInteract;
            }
        }

        public void OnEnable()
        {
            Refresh();

            HighlightStatus = false;
            ActiveContainer.gameObject.SetActive(false);

            // Both subscriptions end on disable, so each enable subscribes again without stacking
            // handlers.
            CurrentLocationState.GetBoost(BoostTypes.Friends)
                .TimeLeftReactive
                .SampleAsTimer()
                .TakeUntilDisable(this.gameObject)
                .Subscribe(OnTimeLeftChanged)
                .AddTo(this);

            PlayerStateManager.FriendsState.GiftCount.TakeUntilDisable(gameObject).Subscribe(OnGiftCountChanged).AddTo(this);

            // This loop has the highlight as its id and is killed on disable, so only one
            // highlight pulse runs on the same transform.
            DG.Tweening.DOTween.Sequence()
            .SetId(Highlight)
            .SetLoops(-1)
            .SetLoops(-1)
            .Append(Highlight.transform.DOScale(0.9f, 0.6f))
            .Append(Highlight.transform.DOScale(1f, 0.6f))
            .Play();
        }

        public void OnDisable()
        {
            DG.Tweening.DOTween.Kill(Highlight);
        }

        /// <summary>
        /// Zero gifts hides the icon and highlights and clears the text. With 3 gifts they are
        /// shown and the text reads 3.
        /// </summary>
        protected void OnGiftCountChanged(int Gifts)
        {
            HighlightStatus = Gifts > 0;
            GiftIcon.SetActive(Gifts > 0);
            GiftCountText.SetLocalText(Gifts > 0 ? Gifts.ToString() : string.Empty);
        }

        /// <summary>
        /// Shows the active container while the friends boost has time left. It calls SetActive
        /// only when the visible state would change.
        /// </summary>
        protected void OnTimeLeftChanged(double Seconds)
        {
            if (Seconds > 0)
            {
                if (!ActiveContainer.gameObject.activeInHierarchy)
                {
                    ActiveContainer.gameObject.SetActive(true);
                }
            }
            else
            {
                if (ActiveContainer.gameObject.activeInHierarchy)
                {
                    ActiveContainer.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Checks CanInteract again at click time, along with the gameplay mode.
        /// </summary>
        public void Clicked(GameInterfaceType gameplayMode)
        {
            if (CanInteract && gameplayMode == GameInterfaceType.Gameplay)
            {
                GameScene.ControllerSettings.PopupManager.ShowFriendsPopup();
            }
        }

        public void Interact(InputStates inputState, GameInterfaceType gameplayMode)
        {
        }

        /// <summary>
        /// An unlocked plot can reach the plots-in-use threshold, so availability is recomputed.
        /// </summary>
        public void OnPlotUnlocked(int plotInUse)
        {
            Refresh();
        }

        protected GrowLocationState CurrentLocationState
        {
            get { return PlayerStateManager.CurrentLocationState; }
        }

        protected LocationGameSettings CurrentLocationSetting
        {
            get { return GameSettingsManager.CurrentLocationSettings; }
        }

        protected GameScene GameScene;
        protected PlayerStateManager PlayerStateManager;
        protected GameSettingsManager GameSettingsManager;

        /// <summary>
        /// Zenject injection point; it supplies the scene, player state and settings that the
        /// properties above read.
        /// </summary>
        [Inject]
        public void Construct(GameScene gameScene, PlayerStateManager playerStateManager, GameSettingsManager gameSettingsManager)
        {
            GameScene = gameScene;
            PlayerStateManager = playerStateManager;
            GameSettingsManager = gameSettingsManager;
        }
    }
}
