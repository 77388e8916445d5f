using System;
using DG.Tweening;
using MelleVel.Assets;
using MelleVel.Common.Elements.UI.Inventory;
using MelleVel.Settings.Elements;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Scenes.Game.Controllers
{
    /// <summary>
    /// Flies reward icons ("doopers") from where a reward was given to the HUD element that counts
    /// it. It is only the animation: callers add the reward themselves, before or after the call,
    /// and a call never throws, so the caller's own logic always goes on.
    /// Each icon runs its own sequence: wait (Delay, then IconInterval per earlier icon), appear,
    /// move to the target (Speed seconds, Easing), refresh the target, then the caller's
    /// ProcessCompiledAnimation parts, then the icon is destroyed.
    /// </summary>
    public class FlyingCoinsController : MonoBehaviour
    {
        #region Settings

        /// <summary>
        /// Art of the flying icons. An unset prefab gets a plain image with the reward's icon from
        /// AssetResources.
        /// </summary>
        public GameObject CoinPrefab;
        public GameObject CashPrefab;
        public GameObject MainFarmCashPrefab;
        public GameObject DestinationEventCashPrefab;
        public GameObject GemPrefab;
        public GameObject JarPrefab;
        public GameObject GoldJarPrefab;
        public GameObject GoldBarPrefab;
        public GameObject StarPrefab;
        public GameObject TournamentPointPrefab;

        /// <summary>
        /// Seconds of one flight when the parameters give no Speed.
        /// </summary>
        public float FlightDuration = 0.6f;

        /// <summary>
        /// Seconds between the starts of two icons of the same call.
        /// </summary>
        public float IconInterval = 0.1f;

        /// <summary>
        /// With several icons, each starts up to this far from the start position, so they do not
        /// sit on top of each other.
        /// </summary>
        public float StartSpread = 0.3f;

        public Ease DefaultEasing = Ease.InSine;

        #endregion

        #region Dependencies

        protected GameScene GameScene;
        protected AssetResources AssetResources;

        [Inject]
        public void Construct(GameScene gameScene, AssetResources assetResources)
        {
            GameScene = gameScene;
            AssetResources = assetResources;
        }

        #endregion

        #region Animations

        public void DOAnimateCoin(DooperParameters Parameters)
        {
            DOAnimate(Parameters, "FlyingCoin", CoinPrefab,
                () => AssetResources.GetIcon(RewardType.Coins, true),
                () => GameScene.LayoutReferences.CoinsInventory);
        }

        /// <summary>
        /// Cash of the location being played, with that location's cash icon.
        /// </summary>
        public void DOAnimateCash(DooperParameters Parameters)
        {
            DOAnimate(Parameters, "FlyingCash", CashPrefab,
                () => AssetResources.GetIcon(RewardType.Cash, true),
                () => GameScene.LayoutReferences.CashInventory);
        }

        /// <summary>
        /// Cash paid to the main farm while another location is played; it keeps the main farm's
        /// cash icon.
        /// </summary>
        public void DOAnimateMainFarmCash(DooperParameters Parameters)
        {
            DOAnimate(Parameters, "FlyingMainFarmCash", MainFarmCashPrefab,
                () => AssetResources.GetIcon(RewardType.Cash, false),
                () => GameScene.LayoutReferences.CashInventory);
        }

        /// <summary>
        /// The event's coins, flown to the destination event button while visiting an event.
        /// </summary>
        public void DOAnimateDestinationEventCash(DooperParameters Parameters)
        {
            DOAnimate(Parameters, "FlyingDestinationEventCash", DestinationEventCashPrefab,
                () => AssetResources.GetIcon(RewardType.Coins, true),
                () => GameScene.LayoutReferences.DestinationEventButton != null
                    ? (Component)GameScene.LayoutReferences.DestinationEventButton.transform
                    : GameScene.LayoutReferences.CashInventory);
        }

        public void DOAnimateGem(DooperParameters Parameters)
        {
            DOAnimate(Parameters, "FlyingGem", GemPrefab,
                () => AssetResources.GetIcon(RewardType.Gems, false),
                () => GameScene.LayoutReferences.GemsInventory);
        }

        public void DOAnimateJarDrop(DooperParameters Parameters)
        {
            DOAnimate(Parameters, "FlyingJar", JarPrefab,
                () => AssetResources.GetIcon(RewardType.Jars, false),
                () => JarTarget);
        }

        public void DOAnimateGoldJarDrop(DooperParameters Parameters)
        {
            DOAnimate(Parameters, "FlyingGoldJar", GoldJarPrefab,
                () => AssetResources.GetIcon(RewardType.GoldJar, false),
                () => JarTarget);
        }

        public void DOAnimateGoldBar(DooperParameters Parameters)
        {
            DOAnimate(Parameters, "FlyingGoldBar", GoldBarPrefab,
                () => AssetResources.GetIcon(RewardType.Credit, false),
                () => GameScene.LayoutReferences.GoldBarsInventory);
        }

        /// <summary>
        /// Experience stars, flown to the level progress bar.
        /// </summary>
        public void DOAnimateStar(DooperParameters Parameters)
        {
            DOAnimate(Parameters, "FlyingStar", StarPrefab,
                () => AssetResources.DefaultMissingSprite,
                () => StarTarget);
        }

        public void DoAnimateTournamentPoint(DooperParameters Parameters)
        {
            DOAnimate(Parameters, "FlyingTournamentPoint", TournamentPointPrefab,
                () => AssetResources.DefaultMissingSprite,
                () => GameScene.LayoutReferences.TournamentButton != null
                    ? GameScene.LayoutReferences.TournamentButton.transform
                    : null);
        }

        #endregion

        #region Targets

        /// <summary>
        /// The jar HUD when the scene has one, else the crops button, which is the jars button.
        /// </summary>
        protected Component JarTarget
        {
            get
            {
                JarHudController JarHud = GameScene.GetComponentInChildren<JarHudController>(true);
                if (JarHud != null)
                {
                    return JarHud;
                }
                return GameScene.LayoutReferences.CropsButton != null ? GameScene.LayoutReferences.CropsButton.transform : null;
            }
        }

        protected Component StarTarget
        {
            get
            {
                ExperienceController Experience = GameScene.GetComponentInChildren<ExperienceController>(true);
                if (Experience == null)
                {
                    return null;
                }
                return Experience.ProgressBar != null ? (Component)Experience.ProgressBar : Experience;
            }
        }

        #endregion

        #region Core

        /// <summary>
        /// EndPosition, when given, replaces the HUD target. Without either, the icons appear and
        /// vanish where they start, so the caller's ProcessCompiledAnimation parts still run.
        /// When the target is a currency counter, ShowBefore keeps it visible from the start until
        /// the last icon is done; each arrival shows it again for a moment.
        /// </summary>
        protected void DOAnimate(DooperParameters Parameters, string Name, GameObject Prefab, Func<Sprite> GetIcon, Func<Component> GetTarget)
        {
            try
            {
                Component Target = Parameters.EndPosition.HasValue ? null : GetTarget();
                InventoryComponent Inventory = Target as InventoryComponent;
                if (Inventory != null && Inventory.Container == null)
                {
                    Inventory = null;
                }

                float Depth = transform.position.z;
                Vector3 Start = new Vector3(Parameters.StartPosition.x, Parameters.StartPosition.y, Depth);
                Vector3 End = Start;
                if (Parameters.EndPosition.HasValue)
                {
                    End = new Vector3(Parameters.EndPosition.Value.x, Parameters.EndPosition.Value.y, Depth);
                }
                else if (Target != null)
                {
                    End = new Vector3(Target.transform.position.x, Target.transform.position.y, Depth);
                }

                int Count = Mathf.Max(1, Parameters.Count ?? 1);
                float Duration = Parameters.Speed ?? FlightDuration;
                Ease Easing = Parameters.Easing ?? DefaultEasing;
                Sprite Icon = Prefab == null ? LoadIcon(GetIcon) : null;

                IDisposable InventoryLock = Parameters.ShowBefore && Inventory != null ? Inventory.Show() : null;
                int Remaining = Count;

                for (int i = 0; i < Count; i++)
                {
                    GameObject Element = CreateElement(Name, Prefab, Icon);
                    Transform ElementTransform = Element.transform;
                    ElementTransform.position = Count > 1
                        ? Start + new Vector3(UnityEngine.Random.Range(-StartSpread, StartSpread), UnityEngine.Random.Range(-StartSpread, StartSpread), 0f)
                        : Start;
                    Element.SetActive(false);

                    Sequence AnimationSequence = DOTween.Sequence();
                    AnimationSequence.AppendInterval(Parameters.Delay + i * IconInterval);
                    AnimationSequence.AppendCallback(() => Element.SetActive(true));
                    AnimationSequence.Append(ElementTransform.DOMove(End, Duration).SetEase(Easing));
                    AnimationSequence.AppendCallback(() =>
                    {
                        if (Inventory != null)
                        {
                            Inventory.ShowTemporary();
                        }
                    });

                    if (Parameters.ProcessCompiledAnimation != null)
                    {
                        Parameters.ProcessCompiledAnimation(AnimationSequence, ElementTransform);
                    }

                    AnimationSequence.AppendCallback(() =>
                    {
                        Destroy(Element);
                        Remaining--;
                        if (Remaining == 0 && InventoryLock != null)
                        {
                            InventoryLock.Dispose();
                        }
                    });
                }
            }
            catch (Exception Exception)
            {
                Debug.LogException(Exception);
            }
        }

        protected Sprite LoadIcon(Func<Sprite> GetIcon)
        {
            if (AssetResources == null)
            {
                return null;
            }
            try
            {
                return GetIcon();
            }
            catch (Exception Exception)
            {
                // A missing icon table only costs the icon, not the animation.
                Debug.LogWarning("FlyingCoinsController: no icon: " + Exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Icons live under this object, so they are drawn on the HUD and go away with the scene.
        /// </summary>
        protected GameObject CreateElement(string Name, GameObject Prefab, Sprite Icon)
        {
            if (Prefab != null)
            {
                return Instantiate(Prefab, transform);
            }

            GameObject Element = new GameObject(Name);
            Element.transform.SetParent(transform, false);
            Image ElementImage = Element.AddComponent<Image>();
            ElementImage.sprite = Icon;
            return Element;
        }

        #endregion
    }
}
