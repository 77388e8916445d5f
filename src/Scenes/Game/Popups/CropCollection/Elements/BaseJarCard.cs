using System;
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.DataTypes;
using MelleVel.Extensions;
using MelleVel.ItemDecoration;
using MelleVel.Localization;
using MelleVel.Persisting;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Sound;
using MelleVel.State;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using Zenject;
using MelleVel.Utils;

namespace MelleVel.Scenes.Game.Popups.CropCollection.Elements
{
    /// <summary>
    /// Base for every jar store card. Zenject fills the managers through Construct and the
    /// controller calls Setup before the card is enabled, so OnEnable can read ItemSetting and the
    /// location state.
    /// </summary>
    public abstract class BaseJarCard : MonoBehaviour
    {
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI DescriptionText;
        public TextMeshProUGUI CountText;

        public Button BuyButton;
        public TextMeshProUGUI BuyButtonText;

        public Image IconImage;

        /// <summary>
        /// Backing fields for the lazy captions. They stay null until first read, so a subclass
        /// override can build them from ItemSetting once Setup has run.
        /// </summary>
        protected ReactiveProperty<string> mDefaultButtonCaption;
        protected ReactiveProperty<int> mCountCaption;
        protected ReactiveProperty<string> mButtonCaption;

        /// <summary>
        /// Null until the first ChangeButtonInteractible call, so the first call always applies its
        /// state even when it is false.
        /// </summary>
        protected bool? LastInteractible;

        protected PlayerStateManager PlayerStateManager;

        protected GameSettingsManager GameSettingsManager;

        protected StageManager StageManager;

        protected GameScene GameScene;

        protected SoundManager SoundManager;

        protected AnalyticsManager AnalyticsManager;

        protected LocalizationManager LocalizationManager;

        /// <summary>
        /// Card Type 
        /// </summary>
        public abstract JarStoreItemType GetCardType { get; }

        /// <summary>
        /// Base Title from JarSettings 
        /// </summary>
        protected string DefaultTitle { get { return ItemSetting.DefaultTitle; } }

        /// <summary>
        /// BaseDescription  from JarSettings with optional Runtime Parameters
        /// </summary>
        protected virtual string DefaultMessage { get { return ItemSetting.DefaultDescription; } }

        /// <summary>
        /// Button Default Caption - Note this is seperate from ButtonCaption becauser the button caption is dynamic
        /// </summary>
        protected virtual ReactiveProperty<string> DefaultButtonCaption
        {
            get
            {
                // The caption is created once from the settings text. Later reads return the same
                // reactive property, so subscribers keep receiving updates.
                if (mDefaultButtonCaption == null)
                    mDefaultButtonCaption = new ReactiveProperty<string>(ItemSetting.ButtonCaption);
                return mDefaultButtonCaption;
            }
        }

        /// <summary>
        /// Count Default Caption
        /// </summary>
        protected abstract ReactiveProperty<int> DefaultCountCaption { get; }

        /// <summary>
        /// Count Caption - Default or Overriden  - Ovferriden from GetJarsFromCoins as the count should be dynamic
        /// </summary>
        protected ReactiveProperty<int> CountCaption
        {
            get
            {
                // The first read caches the subclass default. Later writes to CountCaption.Value
                // reach the subscription made in OnEnable, because it is the same object.
                if (mCountCaption == null)
                    mCountCaption = DefaultCountCaption;
                return mCountCaption;
            }
        }

        /// <summary>
        /// Button Caption - Default or Overriden  - Ovferriden from GetJarsFromCoins as the count should be dynamic
        /// </summary>
        protected ReactiveProperty<string> ButtonCaption
        {
            get
            {
                // The same caching rule applies here. Refresh in the coins card writes through
                // this cached instance rather than asking for a new default.
                if (mButtonCaption == null)
                    mButtonCaption = DefaultButtonCaption;
                return mButtonCaption;
            }
        }

        /// <summary>
        /// Controller 
        /// </summary>
        protected IJarsCardController CardController { get; set; }

        /// <summary>
        /// Card Setting from Store Json
        /// </summary>
        protected JarStoreItem ItemSetting { get; set; }

        protected GrowLocationState CurrentLocationState { get { return PlayerStateManager.CurrentLocationState; } }

        protected LocationGameSettings CurrentLocationSetting { get { return GameSettingsManager.CurrentLocationSettings; } }

        /// <summary>
        /// Initialize the Card with the Setting
        /// </summary>
        /// <param name="Setting"></param>
        public virtual void Setup(JarStoreItem Setting, IJarsCardController Controller)
        {
            // Setup only stores the values. The UI is filled in OnEnable, so Setup has to run
            // before the card becomes active or Validate will hide it.
            CardController = Controller;

            ItemSetting = Setting;
        }

        /// <summary>
        /// Check if all requirements are non empty
        /// </summary>
        protected virtual bool Validate()
        {
            // With no settings there is nothing to show, so the card hides itself and callers stop
            // before touching ItemSetting.
            bool hasData = ItemSetting != null;
            if (!hasData)
                gameObject.SetActiveOptimized(false);
            return hasData;
        }

        /// <summary>
        /// On Enabled we subscribe to the Reactive Properties
        /// </summary>
        public virtual void OnEnable()
        {
            // Validate runs first because DefaultTitle, DefaultMessage and the captions all
            // dereference ItemSetting.
            if (!Validate())
                return;
            TitleText.SetLocalText(DefaultTitle);
            DescriptionText.SetLocalText(DefaultMessage);

            // Each subscription ends when the card is disabled. A ReactiveProperty pushes its
            // current value at once on Subscribe, so the texts are filled right away.
            if (CountCaption != null)
                CountCaption.TakeUntilDisable(gameObject).Subscribe(OnCountCaptionChanged).AddTo(this);
            if (ButtonCaption != null)
                ButtonCaption.TakeUntilDisable(gameObject).Subscribe(OnButtonCaptionChanged).AddTo(this);
        }

        /// <summary>
        /// Update UI After Count Changed
        /// </summary>
        /// <param name="Count"></param>
        protected void OnCountCaptionChanged(int Count)
        {
            if (CountText != null)
                CountText.SetLocalText(Count.ToString());
        }

        /// <summary>
        /// Update UI After ButtonParameter Changed
        /// </summary>
        /// <param name="buttonCaption"></param>
        protected void OnButtonCaptionChanged(string buttonCaption)
        {
            if (BuyButtonText != null)
                BuyButtonText.SetLocalText(buttonCaption);
        }


        /// <summary>
        /// Change ButtonState and Image Colors and TextMeshMaterialPresets
        /// </summary>
        protected void ChangeButtonInteractible(bool v)
        {
            //Setting the same value multiple times causes the material to be changed which is expensive
            if (LastInteractible.HasValue && LastInteractible.Value == v)
                return;
            // Cache the state so that repeated calls with the same value return early before the
            // material swap.
            LastInteractible = v;

            // Inactive children are included so that hidden images also get the right material
            // when they are shown later.
            Image[] ImagesArray = BuyButton.GetComponentsInChildren<Image>(true);
            BuyButton.interactable = v;
            if (v)
            {
                // A null material makes the Image fall back to its default material.
                for (int i = 0; i < ImagesArray.Length; i++)
                    ImagesArray[i].material = null;
            }
            else
            {
                for (int i = 0; i < ImagesArray.Length; i++)
                    ImagesArray[i].material = AssetResources.Instance.UIDisableMaterial;
            }

            // Unlike the image lookup above, this passes no includeInactive flag, so only active
            // texts are dimmed.
            TextMeshProUGUI[] TextArray = BuyButton.GetComponentsInChildren<TextMeshProUGUI>();
            if (TextArray != null && TextArray.Length > 0)
            {
                for (int i = 0; i < TextArray.Length; i++)
                {
                    TextMeshProUGUI mItem = TextArray[i];
                    Color c = mItem.color;
                    // A disabled button shows its texts at quarter opacity; enabled texts go back
                    // to full opacity.
                    if (!v)
                        c.a = 0.250f;
                    else
                        c.a = 1f;
                    mItem.color = c;
                }
            }
        }

        /// <summary>
        /// Used for caption customization of the toast after buying the card
        /// </summary>
        /// <param name="Item"></param>
        protected virtual void ModifyToastParameters(LocalizedTextParameters Item)
        {
            
        }

        /// <summary>
        /// Shows the toast after the buy
        /// </summary>
        protected void ShowToast()
        {

            // The toast text comes from the settings. Subclasses add placeholder values through
            // ModifyToastParameters before the toast is shown.
            LocalizedTextParameters Item = new LocalizedTextParameters();
            Item.SetText(ItemSetting.Toast);
                
            ModifyToastParameters(Item);

            // The card icon doubles as the toast icon, so IconImage must have a sprite assigned.
            GameScene.ShowLevelUpToast(IconImage.sprite, Item);
        }

        /// <summary>
        /// Signals the Controller that the card was clicked
        /// </summary>
        public abstract void OnClicked();

        /// <summary>
        /// Zenject method injection. It runs when the pooler builds the card through the
        /// DiContainer, before Setup and OnEnable.
        /// </summary>
        [Inject]
        public void Construct(
            PlayerStateManager playerStateManager,
            GameSettingsManager gameSettingsManager,
            StageManager stageManager,
            GameScene gameScene,
            SoundManager soundManager,
            AnalyticsManager analyticsManager,
            LocalizationManager localizationManager)
        {
            PlayerStateManager = playerStateManager;
            GameSettingsManager = gameSettingsManager;
            StageManager = stageManager;
            GameScene = gameScene;
            SoundManager = soundManager;
            AnalyticsManager = analyticsManager;
            LocalizationManager = localizationManager;
        }

    }
}
