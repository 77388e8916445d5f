/*
 * Shows the rewards of a claimed code and grants them when the player presses claim. Show stores
 * the code and reward list and resets the per-claim tallies; OnEnable then builds one pooled card
 * per reward. OnClaimClicked grants each card's reward, except that crates are only counted and
 * Credit rewards are left for later. It then sends one analytics event and hides the visuals. A
 * coroutine chain opens the counted crates, shows one gold bar popup per Credit reward, waits for
 * each popup to close before the next, and finally closes this popup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.ItemDecoration;
using MelleVel.Persisting;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Crates;
using MelleVel.State;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Popups.CommunityCodes {
    
    public class RedeemCommunityCodeRewardPopup : BasePopup {

        public Transform            ListContainer;
        public RedeemCommunityCodeRewardItem PresetItem;

        protected ComponentPooler                            mRewardsPooler;
        protected List<RedeemCommunityCodeRewardItem>        mCreatedItems;

        #region DI
        protected ItemDecorationManager     ItemDecorationManager;
        protected PlayerStateManager        PlayerStateManager;
        protected AnalyticsManager          AnalyticsManager;
        protected DiContainer               DiContainer;
        protected GameScene                 GameScene;

        [Inject]
        public void Construct(
            ItemDecorationManager ItemDecorationManager, 
            PlayerStateManager PlayerStateManager, 
            AnalyticsManager AnalyticsManager,
            DiContainer DiContainer,
            GameScene GameScene)
        {
            this.ItemDecorationManager = ItemDecorationManager;
            this.PlayerStateManager    = PlayerStateManager;
            this.AnalyticsManager      = AnalyticsManager;
            this.DiContainer           = DiContainer;
            this.GameScene             = GameScene;
        }
        #endregion
        
        public override InventoryFlag HasInventory => InventoryFlag.All;

        public override GameInterfaceType? FixedLeftInterfaceType => GameInterfaceType.Gameplay;

        /// <summary>
        /// Created on first use, after injection has supplied DiContainer, and reused across
        /// openings.
        /// </summary>
        protected ComponentPooler RewardsPooler {
            get {
                if (mRewardsPooler == null)
                    mRewardsPooler = ComponentPooler.Create<RedeemCommunityCodeRewardItem>(
                        DiContainer,
                        ListContainer,
                        PresetItem,
                        1
                    );
                return mRewardsPooler;
            }
        }

        protected List<CodeClaimReward> Rewards { get; private set; }
        protected List<RedeemCommunityCodeRewardItem> CreatedItems {
            get {
                if (mCreatedItems == null)
                    mCreatedItems = new List<RedeemCommunityCodeRewardItem>();
                return mCreatedItems;
            }
        }

        /// <summary>
        /// Holds a crate count for each crate type, summed over rewards while claiming and emptied
        /// by Show. WaitAndRewardCrate opens one crate per counted unit.
        /// </summary>
        protected Dictionary<CrateSkinType, int> CrateRewardsAchieved = new Dictionary<CrateSkinType, int>();
        /// <summary>
        /// Analytics payload: "Code" plus one entry per claimed reward, keyed by index and type.
        /// </summary>
        protected Dictionary<string, object> StatsObjects = new Dictionary<string, object>();
        /// <summary>
        /// Must be called before the popup is enabled, because OnEnable reads Rewards to build the
        /// cards.
        /// </summary>
        public void Show(string Code, List<CodeClaimReward> Rewards, PopupTrigger Trigger) {
            StatsObjects.Clear();
            CrateRewardsAchieved.Clear();
            StatsObjects["Code"] = Code;
            this.Rewards = Rewards;
            base.Show(Trigger);
        }

        /// <summary>
        /// Sweep runs and CreatedItems is cleared before new cards are made, so cards from an
        /// earlier code are not claimed again.
        /// </summary>
        public void OnEnable() {
            Overlay.SetActiveOptimized(true);
            Container.SetActiveOptimized(true);
            RewardsPooler.Sweep();
            CreatedItems.Clear();
            Rewards.ForEach(Reward => {
                RewardsPooler.CreateObject<RedeemCommunityCodeRewardItem>(Item => {
                    Item.Setup(Reward);
                    CreatedItems.Add(Item);
                });
            });
        }

        /// <summary>
        /// Each index passed to ClaimReward becomes part of that reward's stats key. The event is
        /// sent only after every card is claimed, so it holds all reward entries.
        /// </summary>
        public void OnClaimClicked() {

            for (var i = 0; i < CreatedItems.Count; i++) {
                ClaimReward(CreatedItems[i], i);
            }

            AnalyticsManager.OnRedeemCode(StatsObjects);

            // Only the overlay and container are hidden here; this component keeps running the
            // coroutine chain, and ManualHide at its end closes the popup.
            Overlay.gameObject.SetActive(false);
            Container.gameObject.SetActive(false);

            StartCoroutine(WaitAndRewardCrate(0.1f));
        }

        protected void ClaimReward(RedeemCommunityCodeRewardItem RewardCard, int Index) {
            
            CodeClaimReward Reward = RewardCard.RewardItem;
            // Fly-in animations start at this card's icon position.
            var DooperParams = new DooperParameters {
                StartPosition = RewardCard.ImageIcon.transform.position,
                Count         = 1,
                ShowBefore    = true,
            };
            
            switch (Reward.RewardType) {
                case RewardType.Coins:
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateCoin(DooperParams);
                    // Coins and Cash are recomputed through the card, so they use the location
                    // figures at claim time.
                    Currency CoinsReward = RewardCard.GetRewardQuantity();
                    PlayerStateManager.AddMoney(CoinsReward);
                    AddRewardStats(Index, Reward.RewardType, CoinsReward);
                    break;
                
                case RewardType.Cash:
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateCash(DooperParams);
                    Currency CashReward = RewardCard.GetRewardQuantity();
                    PlayerStateManager.AddSeeds(CashReward);
                    AddRewardStats(Index, Reward.RewardType, CashReward);
                    break;

                case RewardType.Gems:
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateGem(DooperParams);
                    PlayerStateManager.AddGems(Reward.RewardQuantity);
                    AddRewardStats(Index, Reward.RewardType, Reward.RewardQuantity);
                    break;

                case RewardType.Jars:
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateJarDrop(DooperParams);
                    // Jar, gold jar and crate counts use Mathf.RoundToInt, which rounds halves to
                    // even: 2.5 gives 2 and 3.5 gives 4.
                    var JarsReward = Mathf.RoundToInt((float)Reward.RewardQuantity);
                    PlayerStateManager.AddJar(JarsReward);
                    AddRewardStats(Index, Reward.RewardType, JarsReward);
                    break;

                case RewardType.GoldJar:
                    GameScene.ControllerSettings.FlyingCoinController.DOAnimateGoldJarDrop(DooperParams);
                    var GoldJarsReward = Mathf.RoundToInt((float)Reward.RewardQuantity);
                    PlayerStateManager.AddGoldJar(GoldJarsReward, PlayerStateManager.CurrentLocationState);
                    AddRewardStats(Index, Reward.RewardType, GoldJarsReward);
                    break;

                // Credit only records stats here; its gold bars are shown later by
                // WaitAndRewardGoldBar.
                case RewardType.Credit:
                    AddRewardStats(Index, Reward.RewardType, Reward.RewardQuantity);
                    break;

                case RewardType.Business:
                    PlayerStateManager.CurrentLocationState.UnlockBusiness(Reward.RewardValue, UnlockedBusinessFrom.RedeemCode);
                    AddRewardStats(Index, Reward.RewardType, Reward.RewardValue);
                    break;

                case RewardType.ItemDecoration:
                    ItemDecorationManager.Unlock(Reward.RewardValue);
                    AddRewardStats(Index, Reward.RewardType, Reward.RewardValue);
                    break;

                case RewardType.WoodCrate:
                case RewardType.BronzeCrate:
                case RewardType.SilverCrate:
                case RewardType.GoldCrate:
                    CrateSkinType CrateReward;
                    // Maps the crate reward type to its skin type; WoodCrate falls through to the
                    // final else.
                    if(Reward.RewardType == RewardType.GoldCrate)
                    {
                        CrateReward = CrateSkinType.Gold;
                    }
                    else if(Reward.RewardType == RewardType.SilverCrate)
                    {
                        CrateReward = CrateSkinType.Silver;
                    }
                    else if(Reward.RewardType == RewardType.BronzeCrate)
                    {
                        CrateReward = CrateSkinType.Bronze;
                    }
                    else
                    {
                        CrateReward = CrateSkinType.Wood;
                    }
                    var CrateRewardsQuantity = Mathf.RoundToInt((float)Reward.RewardQuantity);
                    // Crates are counted now and opened later. For example, two GoldCrate rewards
                    // of 1 and 2 give Gold → 3.
                    AddCrateReward(CrateReward, CrateRewardsQuantity);
                    AddRewardStats(Index, Reward.RewardType, CrateRewardsQuantity);
                    break;
            }
        }

        protected void AddCrateReward(CrateSkinType CrateType, int Count)
        {
            if (CrateRewardsAchieved.ContainsKey(CrateType))
            {
                CrateRewardsAchieved[CrateType] += Count;
            }
            else
            {
                CrateRewardsAchieved.Add(CrateType, Count);
            }
        }
        /// <summary>
        /// Waits waitDelay seconds, then for each crate type opens one crate per counted unit. Each
        /// time it waits a frame for the crate popup to become active, then waits until it is
        /// inactive, so crates open one at a time. It always goes on to WaitAndRewardGoldBar, even
        /// when no crates were won.
        /// </summary>
        protected IEnumerator WaitAndRewardCrate(float waitDelay)
        {
            GamePopupManager PopupManager = GameScene.ControllerSettings.PopupManager;
            yield return new WaitForSeconds(waitDelay);
            if (CrateRewardsAchieved.Count > 0)
            {
                foreach (KeyValuePair<CrateSkinType, int> Item in CrateRewardsAchieved)
                {
                    // Settings are read through GameSettingsManager.Instance because this class
                    // has no injected GameSettingsManager.
                    var crateSetting = GameSettingsManager.Instance.Setting.Crates.FindByType(Item.Key);
                    for (var iIndex = 0; iIndex < Item.Value; ++iIndex)
                    {
                        PopupManager.CrateOpenPopup.OpenCrate(crateSetting, true, false, PlayerStateManager.State);
                        yield return new WaitForEndOfFrame();
                        while (PopupManager.CrateOpenPopup.IsActiveInHierarchy == true)
                        {
                            yield return true;
                        }
                    }
                }
            }
            
            yield return new WaitForEndOfFrame();
            StartCoroutine(WaitAndRewardGoldBar(0.1f));
        }

        protected IEnumerator WaitAndRewardGoldBar(float waitDelay)
        {
            // Each Credit reward is shown in turn through its own gold bar popup.
            List<CodeClaimReward> GoldRewardsAchieved = Rewards.Where(r => r.RewardType == RewardType.Credit).ToList();

            GamePopupManager PopupManager = GameScene.ControllerSettings.PopupManager;
            
            // Turns off HidePreviousPopupOnShow on the gold bar popup before its first show;
            // nothing here sets it back.
            PopupManager.GoldBarRewardPopup.SetHidePreviousPopupOnShow(false);
            yield return new WaitForSeconds(waitDelay);
            
            foreach (CodeClaimReward GoldRewardAchieved in GoldRewardsAchieved)
            {
                PopupManager.GoldBarRewardPopup.Show(GoldRewardAchieved.RewardQuantity, true, GoldBarEarnedFrom.RedeemCommunityCodeRewards);
                // Each gold bar popup must close before the next one is shown.
                while(PopupManager.GoldBarRewardPopup.IsActiveInHierarchy == true)
                {
                    yield return true;
                }
            }

            yield return new WaitForEndOfFrame();
            // Closes this popup, ending the chain that OnClaimClicked started.
            ManualHide();
        }
        
        /// <summary>
        /// Keys are built as index_type: index 2 with Gems gives "2_Gems". The first value stored
        /// for a key is kept.
        /// </summary>
        public void AddRewardStats(int Index, RewardType RewardType, string Count) {
            var Key = Index.ToString() + "_" + RewardType.ToString();
            if (!StatsObjects.ContainsKey(Key))
                StatsObjects[Key] = Count;
        }
        
        /// <summary>
        /// Uses the same key scheme as the string overload, but stores the value through
        /// AnalyticsManager.AddCurrencyField.
        /// </summary>
        public void AddRewardStats(int Index, RewardType RewardType, Currency Count) {
            var Key = Index.ToString() + "_" + RewardType.ToString();
            if (!StatsObjects.ContainsKey(Key))
                AnalyticsManager.AddCurrencyField(StatsObjects, Key, Count);
        }
    }
}
