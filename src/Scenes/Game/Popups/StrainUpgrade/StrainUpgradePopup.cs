/*
 * Opens a jar for a grow location and reveals the piece it yields. ShowIfAvailable spends a
 * regular or gold jar and draws a gift from the gacha manager. It then applies the
 * duplicate-streak rule, pays duplicate gems, records the piece on the business state and lays out
 * the before and after views, and shows the popup last. The reveal ends either when the animator
 * calls OnPieceLandedInPosition or when a close request comes through AllowHide, and both paths
 * reach finishAnimation. That method runs once per open, shows the toast and swaps to the after
 * view. Rarity is read before and after the piece is recorded, so the toast can tell a plain new
 * piece, a level-up and an unlock apart.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MelleVel;
using MelleVel.Base;
using MelleVel.Monetization;
using MelleVel.Settings.Elements;
using MelleVel.State.Elements;
using MelleVel.State;
using System;
using Random = UnityEngine.Random;
using MelleVel.Scenes.Game.Popups.BusinessSelection;
using MelleVel.IAP;
using System.Linq;
using DataTypes = MelleVel.DataTypes;
using Zenject;
using MelleVel.Settings;
using MelleVel.Achievement;
using MelleVel.Persisting;
using MelleVel.Localization;

namespace MelleVel.Scenes.Game.Popups.StrainUpgrade
{
    public class StrainUpgradePopup : BasePopup
    {
        public Transform CloseButton;
        public Animator JarOpenAnimator;
        public BusinessSelectionItem PresetItem;
        public GameObject BeforeContainer;
        public GameObject AfterContainer;
        public GameObject PieceHitParticleRoot;
        public GameObject DuplicatePieceHitParticleRoot;

        /// <summary>
        /// Before and after views of the business. Each is built from PresetItem on the first open
        /// and set up again on later opens.
        /// </summary>
        protected BusinessSelectionItem BeforePiece;
        protected BusinessSelectionItem AfterPiece;

        public RectTransform PieceParent;
        public RectTransform PieceTransform;
        public RectTransform PieceMask;
        public RectTransform PieceContainer;

        public GameObject PieceUncommonBackground;
        public GameObject PieceCommonBackground;
        public GameObject PieceRareBackground;
        public GameObject PieceEliteBackground;
        public GameObject PieceLegendaryBackground;

        public GameObject BlackJarLid;
        public GameObject GoldJarLid;
        public GameObject GoldJarTag;
        public GameObject GreenJarTag;
        public Image PieceWeedIcon;

        public GameObject UniquePieceGameObject;
        public GameObject DuplicatePieceGameObject;
        public GameObject DuplicatePieceContentGO;

        public TextMeshProUGUI DuplicatePieceGemCountText;

        /// <summary>
        /// The gift being revealed. finishAnimation reads its Have flag, so ShowIfAvailable must
        /// set it before any close request or animation event arrives.
        /// </summary>
        private BusinessGachaPiece PieceFound;

        /// <summary>
        /// Tree rarity captured before and after the piece is recorded. Equal values mean the piece
        /// caused no level change.
        /// </summary>
        private BusinessTreeTypes rarityBeforePiece;
        private BusinessTreeTypes rarityAfterPiece;

        private BusinessState businessState;
        private BusinessSetting businessSetting;
        /// <summary>
        /// Guards finishAnimation so its toast, sounds and view swap run only once per open.
        /// AllowHide also reads it to decide whether a close should first skip the animation.
        /// </summary>
        private bool hasReachedEndOfAnimation = false;

        private bool wasDuplicatePieceFound = false;

        /// <summary>
        /// True when the configured duplicate gem reward is above zero. It gates both the gem
        /// payout and the duplicate hit particles.
        /// </summary>
        private bool GiveGemsReward = false;

        protected GrowLocationState LocationState { get; set; }
        protected LocationGameSettings LocationSetting => LocationState.LocationSettings;

        protected PlayerStateManager PlayerStateManager;
        protected GameSettingsManager GameSettingsManager;
        protected DiContainer DiContainer;
        protected GameScene GameScene;
        protected AnalyticsManager AnalyticsManager;
        protected AchievementManager AchievementManager;

        public void OnEnable()
        {
        }

        /// <summary>
        /// Spends one jar when deductJar is set, draws a piece and shows the popup. It returns
        /// without showing anything when the chosen jar count is zero or below, or when the draw
        /// yields no gift.
        /// </summary>
        public void ShowIfAvailable(GrowLocationState locationState, bool uniquePiece, bool deductJar)
        {
            LocationState = locationState;

            // Gold jars pay for unique draws and regular jars pay for random draws. This same
            // reactive counter is refunded further down if the draw fails.
            var jars = uniquePiece ? LocationState.GoldJars : LocationState.Jars;
            if (deductJar) {
                if (jars.Value <= 0) {
                    return;
                }

                jars.Value--;
            }

            if (uniquePiece) {
                GreenJarTag.SetActive(false);
                GoldJarTag.SetActive(true);
                BlackJarLid.SetActive(false);
                GoldJarLid.SetActive(true);

                PieceFound = PlayerStateManager.GatchaManager.GetUniqueGachaGift(LocationState);
            } else {
                GreenJarTag.SetActive(true);
                GoldJarTag.SetActive(false);
                BlackJarLid.SetActive(true);
                GoldJarLid.SetActive(false);

                PieceFound = PlayerStateManager.GatchaManager.GetRandomGachaGift(LocationState);
            }

            // A null draw gives back the jar taken above, so a failed open costs nothing and the
            // popup stays hidden.
            if (PieceFound == null)
            {
                if (deductJar) {
                    jars.Value++; // Revert jar value
                }

                return;
            }

            // A duplicate that still counts toward the streak raises it. Once the limit is hit,
            // the draw is swapped for a unique gift when one remains, so the values below describe
            // the replacement piece. A new or maxed-out piece resets the streak.
            if (PieceFound.Have && !PieceFound.MaxedOut) {
                var hasReachedLimit = PlayerStateManager.GatchaManager.IncrementConsecutiveDuplicatesDidReachLimit();
                if (hasReachedLimit) {
                    AnalyticsManager.SendEvent("JarDuplicateLimitReached");
                    // If no unique gift remains, the null result falls back to the original
                    // duplicate, so PieceFound never becomes null here.
                    PieceFound = PlayerStateManager.GatchaManager.GetUniqueGachaGift(LocationState) ?? PieceFound;
                }
            } else {
                PlayerStateManager.GatchaManager.ResetConsecutiveDuplicateStreak();
            }

            // the event end callback isn't immediately triggered if the animation is skipped, so we
            // have to set this only if an animation will be played
            hasReachedEndOfAnimation = false;

            businessSetting = LocationSetting.Businesses.GetByKey(PieceFound.BusinessKey);
            businessState = LocationState.BusinessStates.GetByKey(PieceFound.BusinessKey);

            // The duplicate reward comes from the location defaults. For example, a value of 5
            // shows "+5", while a value of 0 hides the gem content and pays nothing.
            int duplicatePieceReward = LocationSetting.Defaults.DuplicatePieceGemCount;
            DuplicatePieceGemCountText.SetLocalText( "+" + duplicatePieceReward.ToString());
            GiveGemsReward = duplicatePieceReward > 0;
            DuplicatePieceContentGO.SetActive(PieceFound.Have && GiveGemsReward);

            // Have is read before SetPieceCollected below, so it still means the player owned this
            // piece before opening this jar.
            DuplicatePieceGameObject.SetActive(PieceFound.Have);
            UniquePieceGameObject.SetActive(!PieceFound.Have);

            AnalyticsManager.OnPieceFound(businessSetting, businessState, PieceFound);

            // Every successful open counts toward the jar totals and achievements. A gold jar is
            // also counted in its own totals.
            LocationState.TotalJarsOpened++;
            AchievementManager.Processor.OnJarOpen();
            if (uniquePiece) {
                LocationState.TotalGoldJarsOpened++;
                AchievementManager.Processor.OnGoldJarOpen();
            }


            // Duplicate gems are paid and saved when the jar opens, before the animation plays, so
            // closing early does not lose them.
            if (PieceFound.Have && GiveGemsReward) {
                SoundManager.TriggerEvent("OnFoundPieceDuplicate");
                PlayerStateManager.AddGems(duplicatePieceReward, false, doSave: true);
                LocationState.TotalDuplicatePiecesFound++;
                AchievementManager.Processor.OnDuplicatePieceFound();
            }

            wasDuplicatePieceFound = PieceFound.Have;

            PieceWeedIcon.sprite = businessSetting.IconSprite;

            // At most one of the five listed rarity backgrounds is active. A rarity outside those
            // five leaves all of them hidden.
            PieceCommonBackground.SetActive(PieceFound.Rarity == BusinessTreeTypes.Common);
            PieceUncommonBackground.SetActive(PieceFound.Rarity == BusinessTreeTypes.Uncommon);
            PieceRareBackground.SetActive(PieceFound.Rarity == BusinessTreeTypes.Rare);
            PieceEliteBackground.SetActive(PieceFound.Rarity == BusinessTreeTypes.Elite);
            PieceLegendaryBackground.SetActive(PieceFound.Rarity == BusinessTreeTypes.Legendary);

            // The collection is treated as a square grid: 4 pieces give 2 by 2, 9 give 3 by 3 and
            // 16 give 4 by 4. Any other count keeps the multiplier at 1, so the whole image shows
            // as a single cell.
            int totalPiecesInCollection = PieceFound.CollectionIndexes.Count;
            float pieceSizeMultiplier = 1;
            if (totalPiecesInCollection == 4) {
                pieceSizeMultiplier = 2;
            } else if (totalPiecesInCollection == 9) {
                pieceSizeMultiplier = 3;
            } else if (totalPiecesInCollection == 16) {
                pieceSizeMultiplier = 4;
            }

            float width = PieceContainer.sizeDelta.x;
            float height = PieceContainer.sizeDelta.y;

            // Each cell is the container size divided by the grid side, and the mask takes that
            // cell size. For example, a 300 by 300 container in a 3 by 3 grid gives 100 by 100
            // cells.
            float pieceWidth = width / pieceSizeMultiplier;
            float pieceHeight = height / pieceSizeMultiplier;

            // The piece's position in its collection's list fixes its cell in row-major order.
            // IndexOf gives -1 if the piece index is not in the list.
            int pieceIndex = PieceFound.CollectionIndexes.IndexOf(PieceFound.PieceIndex);

            PieceMask.sizeDelta = new Vector2(pieceWidth, pieceHeight);

            // Finds the row and column of that cell. For 9 pieces and pieceIndex 5, row = ceil(6 /
            // 3) - 1 = 1 and column = 5 % 3 = 2; the remainder is already a whole number, so Ceil
            // leaves it unchanged.
            float row = Mathf.Ceil((pieceIndex + 1) / pieceSizeMultiplier) - 1;
            float column = Mathf.Ceil(pieceIndex % pieceSizeMultiplier);

            // The container is shifted by the negative cell offset so that cell lines up with the
            // mask. In the example above, with 100 by 100 cells, the shift is (-200, -100).
            float x = -(column * pieceWidth);
            float y = -(row * pieceHeight);

            PieceContainer.anchoredPosition = new Vector2(x, y);

            // The scale grows with grid size. A multiplier of 2 gives about 1.33, 3 gives 2, 4
            // gives about 2.67 and 1 gives about 0.67.
            float pieceScale = pieceSizeMultiplier / 3 * 2;
            PieceTransform.localScale = new Vector3(pieceScale, pieceScale, 1);

            // Must be read before SetPieceCollected, because that call can change the tree's
            // current rarity.
            rarityBeforePiece = businessState.BusinessTreeState.CurrentRarity;

            // An existing before item is set up again with the current business rather than
            // rebuilt. Only the first open instantiates it.
            if (BeforePiece != null)
            {
                BeforePiece.Setup(businessSetting, businessState, null, BusinessDisplayType.StrainUpgrade);
            }
            else
            {
                BeforePiece = CreateItem(businessSetting, businessState, BeforeContainer);
            }

            // register the piece to the state, this could also be done when the gift is opened instead.
            businessState.SetPieceCollected(PieceFound);

            var businessTreeState = businessState.BusinessTreeState;
            rarityAfterPiece = businessTreeState.CurrentRarity;

            // The sound follows the tree's next rarity once this piece is counted. Rare and
            // Legendary each have their own sound, and every other value uses the normal one.
            switch (businessTreeState.NextRarity) {
                case BusinessTreeTypes.Rare: {
                    SoundManager.TriggerEvent("OnFoundPieceSilver");
                    break;
                }
                case BusinessTreeTypes.Legendary: {
                    SoundManager.TriggerEvent("OnFoundPieceGold"); 
                    break;
                }
                default: {
                    SoundManager.TriggerEvent("OnFoundPieceNormal");
                    break;
                }
            }

            if (AfterPiece != null)
            {
                AfterPiece.Setup(businessSetting, businessState, null, BusinessDisplayType.StrainUpgrade);
            }
            else
            {
                AfterPiece = CreateItem(businessSetting, businessState, AfterContainer);
            }

            // Resets the views left by any earlier open: no particles, the before view visible and
            // the flying piece shown, ready for the jar animation.
            PieceHitParticleRoot.SetActive(false);
            DuplicatePieceHitParticleRoot.SetActive(false);

            AfterContainer.gameObject.SetActive(false);
            BeforeContainer.gameObject.SetActive(true);
            PieceParent.gameObject.SetActive(true);

            // Shown only after all state and views are set, so an immediate close request already
            // finds PieceFound and both rarities in place.
            Show();

            // Reports the opened jar to the save manager once the popup is up.
            PlayerStateManager.PlayerStateSaveManager.OnEvent(SaveMajorEvents.OpenedJar);
        }

        /// <summary>
        /// Triggered by the ball animator
        /// </summary>
        public void OnPieceLandedInPosition()
        {
            // will show level-up toast
            finishAnimation(true);
        }

        /// <summary>
        /// Ends the jar reveal once. It picks the particles and the toast from whether the piece
        /// was already owned and whether the rarity changed, then swaps the flying piece for the
        /// after view. When it is called from a close request rather than by the animator, it also
        /// jumps the jar animation to its end.
        /// </summary>
        private void finishAnimation(bool isFromAnimationTrigger = false)
        {
            if (hasReachedEndOfAnimation) {
                return;
            }

            // A piece the player did not own gets the normal hit particles. A duplicate gets its
            // own particles only when a gem reward exists, so a zero reward shows no particles at
            // all.
            PieceHitParticleRoot.SetActive(!wasDuplicatePieceFound);
            DuplicatePieceHitParticleRoot.SetActive(wasDuplicatePieceFound && GiveGemsReward);

            hasReachedEndOfAnimation = true;

            if (!PieceFound.Have)
            {
                // The same rarity before and after means a new piece with no level change.
                // Otherwise the toast reports a level-up, or an unlock when the tree went from
                // Locked to Common.
                if (rarityBeforePiece == rarityAfterPiece)
                {
                    this.GameScene.ShowLevelUpToast(AfterPiece.Icons.FirstOrDefault().sprite, (LocalizedTextParameters)"[#Popups.StrainUpgrade.Notification.NewPieceFound]");
                    SoundManager.TriggerEvent("OnFoundPieceNew");
                }
                else
                {
                    string locKey = "[#Popups.StrainUpgrade.Notification.StrainLevelUp]";
                    if (rarityBeforePiece == BusinessTreeTypes.Locked && rarityAfterPiece == BusinessTreeTypes.Common) {
                        locKey = "[#Popups.StrainUpgrade.Notification.StrainUnlocked]";
                    }

                    // The key is resolved to text first so the business name can fill its
                    // placeholder before the toast shows it.
                    var resolvedText = LocalizationManager.Resolve((LocalizedTextParameters)locKey).Replace("{businessName}", businessSetting.Name);
                    this.GameScene.ShowLevelUpToast(AfterPiece.Icons.FirstOrDefault().sprite, (LocalizedTextParameters)resolvedText);
                    AnalyticsManager.OnCropLevelUp(businessSetting, businessState);
                    SoundManager.TriggerEvent("OnFoundPieceNewAndLevelUp");
                }
            }
            else
            {
                this.GameScene.ShowLevelUpToast(AfterPiece.Icons.FirstOrDefault().sprite, (LocalizedTextParameters)"[#Popups.StrainUpgrade.Notification.DuplicatePieceFound]");
                SoundManager.TriggerEvent("OnFoundPieceDuplicate");
            }

            // Plays the JarOpen state on layer 0 at normalized time 1, which is its end, then
            // stops playback. A skipped reveal therefore looks the same as a finished one.
            if (!isFromAnimationTrigger) {
                JarOpenAnimator.Play(Animations.JarOpen, 0, 1);
                JarOpenAnimator.StopPlayback();
            }

            PieceParent.gameObject.SetActive(false);
            AfterContainer.gameObject.SetActive(true);
            BeforeContainer.gameObject.SetActive(false);
        }

        /// <summary>
        /// Instantiates the preset item under the container while keeping its local layout. It
        /// injects the copy so its dependencies are present before Setup runs, then enables it.
        /// </summary>
        public BusinessSelectionItem CreateItem(BusinessSetting businessSetting, BusinessState businessState, GameObject container)
        {
            var itemGameObject = Instantiate(this.PresetItem.gameObject, container.transform, false);
            DiContainer.InjectGameObject(itemGameObject);
            var item = itemGameObject.GetComponent<BusinessSelectionItem>();
            item.Setup(businessSetting, businessState, null, BusinessDisplayType.StrainUpgrade);
            item.gameObject.SetActive(true);

            return item;
        }

        /// <summary>
        /// A close request during the reveal only skips to its end. A second request, made once the
        /// flag is set, hides the popup.
        /// </summary>
        public override void ManualHide()
        {
            if (AllowHide()) {
                base.ManualHide();
            }
        }

        protected bool AllowHide()
        {
            if (!hasReachedEndOfAnimation) {
                finishAnimation(false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Left empty so that opening this popup plays no sound here. The jar sounds come from
        /// ShowIfAvailable and finishAnimation instead.
        /// </summary>
        protected override void PlayOpenSound()
        {
        }

        /// <summary>
        /// Called by Zenject to supply the managers used above. They must be set before
        /// ShowIfAvailable runs.
        /// </summary>
        [Inject]
        public void Construct(DiContainer diContainer, PlayerStateManager playerStateManager, GameSettingsManager gameSettingsManager,
            GameScene gameScene, AnalyticsManager analyticsManager, AchievementManager achievementManager)
        {
            this.PlayerStateManager = playerStateManager;
            this.GameSettingsManager = gameSettingsManager;
            this.DiContainer = diContainer;
            this.GameScene = gameScene;
            AnalyticsManager = analyticsManager;
            AchievementManager = achievementManager;
        }
    }
}
