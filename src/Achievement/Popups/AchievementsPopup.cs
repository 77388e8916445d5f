/*
 * Lists achievements as rows in a scrolling popup, keeping one AchievementItem per achievement ID.
 * On each enable it clones the preset row for any valid achievement not yet listed, injects the
 * clone and links it back to the popup. It then refreshes persisting achievements and sorts and
 * refreshes every row. Rows call RefreshAchievementsList again after a claim to re-sort.
 */
using MelleVel.DataTypes;
using MelleVel.Base;
using MelleVel.Settings;
using MelleVel.State;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Achievement.Popups
{
    public class AchievementsPopup : BasePopup
    {
        public ScrollRect ScrollContainer;
        public AchievementItem PresetItem;

        /// <summary>
        /// Rows stay in this dictionary across enables, so each achievement ID is instantiated only
        /// once.
        /// </summary>
        public Dictionary<string,AchievementItem> ItemsCollection = new Dictionary<string, AchievementItem>();

        public override InventoryFlag HasInventory => InventoryFlag.All;
        
        protected AchievementManager AchievementManager;
        protected GameSettingsManager GameSettingsManager;
        protected PlayerStateManager PlayerStateManager;
        protected DiContainer DiContainer;

        [Inject]
        public void Construct(AchievementManager achievementManager, PlayerStateManager playerStateManager, GameSettingsManager gameSettingsManager, DiContainer diContainer)
        {
            AchievementManager = achievementManager;
            PlayerStateManager = playerStateManager;
            GameSettingsManager = gameSettingsManager;
            DiContainer = diContainer;
        }

        public void OnEnable()
        {
            var ValidAchievements = AchievementManager.GetValidAchievements();

            foreach (var item in ValidAchievements)
            {
                if (!ItemsCollection.ContainsKey(item.ID))
                {
                    // Clones share the preset's parent and therefore its layout container.
                    var AchievementItemObject = Instantiate(PresetItem.gameObject, PresetItem.transform.parent);
                    // Injection has to come before Refresh, which uses the injected managers.
                    DiContainer.InjectGameObject(AchievementItemObject);

                    var AchievementItemComponent = AchievementItemObject.GetComponent<AchievementItem>();
                    AchievementItemComponent.ParentPopup = this;
                    AchievementItemComponent.AchievementSetting = item;
                    ItemsCollection.Add(item.ID, AchievementItemComponent);
                    // Activated explicitly, so the clone shows even if the preset is inactive.
                    AchievementItemObject.gameObject.SetActive(true);
                }
            }

            AchievementManager.RefreshPersistingAchievements();
            RefreshAchievementsList();
            // A value of 1 scrolls the list back to the top.
            ScrollContainer.verticalNormalizedPosition = 1;
        }

        /// <summary>
        /// Sorts by order type in ascending enum order, then by progress toward the active tier,
        /// highest first, and gives each row its index; e.g. two CurrentTier rows at 0.8 and 0.3
        /// take indices in that order.
        /// </summary>
        public void RefreshAchievementsList()
        {
            int i = 0;
            // Getting a state creates a default CurrentTier entry for any achievement that lacks
            // one.
            var List = ItemsCollection.Select(x => x.Value).Select(x => new { Setting = x.AchievementSetting, Component = x, State = PlayerStateManager.State.AchievementsState.GetAchievementState(x.AchievementSetting.ID) })
                .OrderBy(x => x.State.OrderType)
                .ThenByDescending(x => GetCurrentProgress(x.Setting.ID)).ToList();
            foreach (var item in List)
            {
                item.Component.Refresh(i);
                i++;
            }
        }

        /// <summary>
        /// Current value over active tier target, e.g. 30 of 120 gives 0.25; 0 when the ID matches
        /// no setting or no tier is still unachieved.
        /// </summary>
        private float GetCurrentProgress(string ID)
        {
            var Achievement = GameSettingsManager.Setting.Achievements.Where(x => x.ID == ID).FirstOrDefault();
            if (Achievement != null)
            {

                var CurrentTier = PlayerStateManager.State.AchievementsState.GetActiveTier(Achievement);
                if (CurrentTier != null)
                {
                    var CurrentProgress = (Currency) AchievementManager.Processor.GetCurrentValue(Achievement);
                    var Target = (Currency)CurrentTier.Target;

                   return (CurrentProgress / Target).ToFloat();
                }
            }
            return 0;
        }
    }
}
