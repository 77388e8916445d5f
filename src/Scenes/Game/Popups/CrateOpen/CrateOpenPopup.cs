/*
 * Runs the crate-opening popup. OpenCrate resets state, skins the crate, pauses player-state
 * saving, records crate-open counts and achievements, and shows the popup. After that, each
 * OnPlayerTap takes the next step: ignore taps until the crate has appeared, then open it, then
 * deal and award one card per tap, logging each into Data, and finally send a "Crate Opened" event
 * and hide. CrateAnimationController supplies the appeared and opened flags, and
 * CrateCard.IsInPlace decides whether a tap deals a card or only finishes the current one. DOHide
 * runs the close callback and releases the save pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Achievement;
using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Settings.Elements.Crates;
using MelleVel.State;
using MelleVel.State.Elements;
using TMPro;
using UnityEngine;
using Zenject;
using Currency = MelleVel.DataTypes.Currency;
using static MelleVel.Extensions.UnityExtensions;

namespace MelleVel.Scenes.Game.Popups.CrateOpen
{
    public class CrateOpenPopup : BasePopup
    {
        public TextMeshProUGUI CardsRemainingLabel;
        public GameObject PresetCrate;
        public CrateCard PresetCard;

        public CrateSetting Crate;
        public GameObject CurrentCrate;
        public CrateCard CurrentCard;
        public CrateSkin CurrentCrateSkin;

        private CrateDropController crateDropController;

        public override InventoryFlag HasInventory
        {
            get
            {
                return InventoryFlag.All;
            }
        }

        /// <summary>
        /// Uses the location state passed to OpenCrate, falling back to the base popup's when none
        /// was stored.
        /// </summary>
        public override GrowLocationState InventoryState {
            get {
                return LocationState ?? base.InventoryState;
            }
        }

        /// <summary>
        /// Looked up among the children on every access, so it can be null; OnPlayerTap checks for
        /// that.
        /// </summary>
        private CrateAnimationController CrateAnimationController
        {
            get
            {
                return GetComponentInChildren<CrateAnimationController>();
            }
        }
        
        public override GameInterfaceType InterfaceType
        {
            get
            {
                return GameInterfaceType.PopupOpenCrate;
            }
        }

        public void OpenCrate(CrateSetting CrateSetting, bool ForceShow = false, bool? OverrideHidePreviousPopup = null, GrowLocationState LocationState = null, Action CloseCallBack = null, PopupTrigger OverrideTrigger = null)
        {
            // Clears the analytics payload from any earlier crate, so each per-card key is added
            // only once per crate.
            Data.Clear();

            if (OverrideTrigger == null)
            {
                OverrideTrigger = GenerateTrigger(ForceShow, OverrideHidePreviousPopup);
            }

            // Saving stays paused until DOHide disposes this handle, which covers every award made
            // by the taps.
            SaveLock = PlayerStateManager.PlayerStateSaveManager.Pause();

            if(LocationState == null)
            {
                LocationState = PlayerStateManager.CurrentLocationState;
            }

            // Passing true includes inactive children. When the location is a PlayerState, each
            // skinned sprite is reverted and disabled; otherwise every one is enabled.
            var locationSprites = GetComponentsInChildren<SkinnedGameSprite>(true);
            for (var i = 0; i < locationSprites.Count(); i++)
            {
                if (LocationState is PlayerState)
                {
                    locationSprites[i].RevertSprite();
                    locationSprites[i].enabled = false;
                }
                else
                {
                    locationSprites[i].enabled = true;
                }

            }

            this.LocationState = LocationState;

            hasPlayedOpenSound = false;

            Crate = CrateSetting;

            // The preset crate object is used whenever no crate has been assigned yet.
            if (CurrentCrate == null)
            {
                CurrentCrate = PresetCrate;
            }

            var skinnedCrateIcon = CurrentCrate.GetComponent<SkinnedCrateIcon>();

            skinnedCrateIcon.SkinType = Crate.CrateSkinType;

            // Refresh returns the skin whose reveal, open and card sound names are used here and
            // in OnPlayerTap; each sound is skipped when the skin or its name is missing.
            CurrentCrateSkin = skinnedCrateIcon.Refresh();

            if (CurrentCrateSkin != null && !string.IsNullOrEmpty(CurrentCrateSkin.SoundReveal))
            {
                SoundManager.TriggerEvent(CurrentCrateSkin.SoundReveal);
            }

            CurrentCrate.SetActive(true);

            CurrentCard = null;

            CurrentCard = PresetCard;

            // Starting in place means the first dealing tap goes straight to a drop instead of
            // only ending an animation.
            CurrentCard.IsInPlace = true;

            crateDropController = Crate.GetDropController(PlayerStateManager, LocationState);

            CurrentCard.DropSetting = crateDropController.NextDrop;

            CurrentCard.name = "Card #" + OpenCardsCount;

            CurrentCard.gameObject.SetActive(false);

            // Remaining cards are dropCount minus the cards dealt, e.g. a crate with dropCount 3
            // shows 3 here.
            OpenCardsCount = 0;

            TotalDropCards = Crate.dropCount;

            CardsRemainingLabel.SetLocalText((TotalDropCards - OpenCardsCount).ToString());

            #region Achievement Stuff

            // Increments the matching counter on the current location state (not the LocationState
            // argument) and calls its achievement hook. Platinum maps to the Fire counters, and
            // other skin types record nothing.
            switch (CrateSetting.CrateSkinType)
            {
                case CrateSkinType.Wood:
                    PlayerStateManager.CurrentLocationState.TotalWoodCratesOpened++;
                    AchievementManager.Processor.OnWoodOpenCrate();
                    break;
                case CrateSkinType.Bronze:
                    PlayerStateManager.CurrentLocationState.TotalBronzeCratesOpened++;
                    AchievementManager.Processor.OnBronzeOpenCrate();
                    break;
                case CrateSkinType.Silver:
                    PlayerStateManager.CurrentLocationState.TotalSilverCratesOpened++;
                    AchievementManager.Processor.OnSilverOpenCrate();
                    break;
                case CrateSkinType.Gold:
                    PlayerStateManager.CurrentLocationState.TotalGoldCratesOpened++;
                    AchievementManager.Processor.OnGoldOpenCrate();
                    break;
                case CrateSkinType.Platinum:
                    PlayerStateManager.CurrentLocationState.TotalFireCratesOpened++;
                    AchievementManager.Processor.OnFireOpenCrate();
                    break;
            }

            #endregion

            this.CloseCallBack = CloseCallBack;

            Show(OverrideTrigger);
        }

        public void OnPlayerTap()
        {
            // Taps are ignored until the crate controller reports that the crate has appeared.
            if (CrateAnimationController == null 
                || !CrateAnimationController.HasCrateAppeared)
            {
                return;
            }

            // The first accepted tap starts the open animation; the open sound plays at most once
            // per OpenCrate because the flag is reset there.
            if (!CrateAnimationController.HasCrateBeenOpened)
            {
                CrateAnimationController.TriggerCrateOpen();

                if (CurrentCrateSkin != null && !string.IsNullOrEmpty(CurrentCrateSkin.SoundOpen) && !hasPlayedOpenSound)
                {
                    hasPlayedOpenSound = true;

                    SoundManager.TriggerEvent(CurrentCrateSkin.SoundOpen);
                }

                return;
            }

            bool shouldDrop = true;

            if (CurrentCard != null)
            {
                // A tap during a card's animation only jumps it to its end and deals nothing; a
                // settled card is marked as not in place before the next card is dealt.
                if (!CurrentCard.IsInPlace)
                {
                    CurrentCard.JumpToAnimationEnd();

                    shouldDrop = false;
                }
                else
                {
                    CurrentCard.IsInPlace = false;
                }
            }

            if (shouldDrop)
            {
                var nextDrop = crateDropController.NextDrop;

                // A null drop leaves everything unchanged, including the remaining label.
                if (nextDrop != null)
                {
                    // With dropCount 3, dealing taps raise the count to 1, 2 and 3 (remaining 2,
                    // 1, 0). The next dealing tap finds 0 left, adds CrateType to Data, sends the
                    // event and hides.
                    if (TotalDropCards - OpenCardsCount <= 0)
                    {
                        Data.Add("CrateType", Crate.CrateSkinType.ToString());
                        AnalyticsManager.SendEvent("Crate Opened", Data);

                        ManualHide();
                    }
                    else
                    {
                        CurrentCard.DropSetting = nextDrop;
                        // Toggling the card off and on reruns CrateCard.OnEnable, which redraws
                        // the title, icon and value for the new drop.
                        CurrentCard.gameObject.SetActive(false);
                        CurrentCard.gameObject.SetActive(true);

                        // The drop is awarded as soon as it is dealt, to the LocationState given
                        // to OpenCrate.
                        CurrentCard.DropSetting.Award(PlayerStateManager, LocationState);

                        OpenCardsCount++;

                        if (CurrentCrateSkin != null && !string.IsNullOrEmpty(CurrentCrateSkin.SoundCard))
                        {
                            SoundManager.TriggerEvent(CurrentCrateSkin.SoundCard);
                        }

                        var value = (Currency) nextDrop.DroppedValue;

                        // Keys are unique per card, e.g. a Gem first card adds "1_Reward_Gem" with
                        // its formatted value.
                        Data.Add($"{OpenCardsCount}_Reward_{nextDrop.CrateDropType}", value.ToString(true));
                    }

                    CardsRemainingLabel.SetLocalText((TotalDropCards - OpenCardsCount).ToString());
                }
            }
        }

        /// <summary>
        /// Other popups wait in the queue until every card is dealt.
        /// </summary>
        public override bool IsAutoHideTriggerAllowed { get { return false; } }

        public override ReactiveBool IsManualHideTriggerAllowed
        {
            get
            {
                return new ReactiveBool(false);
            }
        }

        protected override void PlayOpenSound()
        {
            // Do nothing on purpose
        }

        protected override void DOHide()
        {
            // The close callback runs before the base hide, and the save pause is released last.
            CloseCallBack.Trigger(); 

            base.DOHide();

            SaveLock.SafeDispose();
        }

        protected Action CloseCallBack;

        protected bool hasPlayedOpenSound = false;

        /// <summary>
        /// OpenCardsCount counts the cards dealt for the current crate; TotalDropCards holds that
        /// crate's dropCount.
        /// </summary>
        private int OpenCardsCount = 0;
        private int TotalDropCards = 0;

        protected GrowLocationState LocationState;

        protected System.IDisposable SaveLock;

        protected AchievementManager AchievementManager;
        protected PlayerStateManager PlayerStateManager;
        protected AnalyticsManager AnalyticsManager;
        protected GameScene GameScene;

        protected Dictionary<string, object> Data = new Dictionary<string, object>();

        /// <summary>
        /// Zenject calls this to supply the managers before the popup is used.
        /// </summary>
        [Inject]
        public void Construct(AchievementManager achievementManager, PlayerStateManager playerStateManager, AnalyticsManager analyticsManager, GameScene gameScene)
        {
            PlayerStateManager = playerStateManager;
            AchievementManager = achievementManager;
            AnalyticsManager = analyticsManager;
            GameScene = gameScene;
        }
    }
}
