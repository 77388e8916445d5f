/*
 * Groups the game scene's controllers: most are plain fields set outside this class, while a few
 * properties find components under GameScene.Instance, which must exist when they are read.
 * FlyingCoinController caches its hit, but the boost and sofa properties search again on every
 * read.
 */
using System;
using MelleVel.Game.Elements;
using MelleVel.Scenes.Game.Controllers;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Scenes.Game.Elements.Watering;
using UnityEngine;
using MelleVel.Scenes.Game.News;
using MelleVel.Scenes.Game.Menu;
using MelleVel.Scenes.Game.Popups;
using MelleVel.Scenes.Game.Tutorial;
using Zenject;

namespace MelleVel.Scenes.Game
{
    [Serializable]
    public class GameSceneControllers
    {
        protected FlyingCoinsController mFlyingCoinController { get; set; }

        public FlyingCoinsController FlyingCoinController
        {
            get
            {
                if (mFlyingCoinController == null)
                {
                    // Refilled whenever the cached value reads as null, including after the
                    // component is destroyed.
                    mFlyingCoinController = GameScene.Instance.GetComponentInChildren<FlyingCoinsController>(true);
                }
                return mFlyingCoinController;
            }
        }

        public GamePopupManager PopupManager;
        public MenuManager MenuManager;

        public ShortBoostComponent MusicBoostComponent
        {
            get
            {
                // Returns the first ShortBoostComponent in the scene, inactive ones included, or
                // null if there is none.
                return GameScene.Instance.GetComponentInChildren<ShortBoostComponent>(true);
            }
        }

        public LongBoostComponent LightBoostComponent
        {
            get
            {
                return GameScene.Instance.GetComponentInChildren<LongBoostComponent>(true);
            }
        }

        public SofaComponent SofaComponent
        {
            get
            {
                // Any exception during the lookup, such as a missing scene instance, is swallowed
                // and reported as null, so callers then see no sofa.
                try
                {
                    return GameScene.Instance.GetComponentInChildren<SofaComponent>(true);
                }
                catch
                {
                    return null;
                }
            }
        }

        public DoopersController DoopersController;
        public HarvestController HarvestController;
        public TouchController TouchController;
        public PurchasableNotificationController PurchasableNotificationController;
        public WateringModeSlideComponent WateringModeSlideComponent;
        public WaterModeButton WaterModeButton;
        public TutorialManager TutorialManager;
        public VignetteComponent VignetteController;
        public FadeBlackComponent FadeBlackComponent;
        public GlobalGiftController GlobalGiftController;
        public NewsController NewsController;
        public GameSkinManager GameSkinManager;
    }
}
