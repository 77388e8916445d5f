/*
 * A singleton debug menu, created from a prefab through a Zenject container, that keeps the
 * injected game managers and a string-keyed table of DebugOption entries. Each DebugOption
 * describes one button: a reactive caption, background and text colours, a position, a separator
 * flag and a callback. Optional providers let the caption and colour be recomputed through
 * RefreshLayout. When a button is pressed, SendCallBack runs either the plain callback or the
 * response callback, then reports the caption, plus the response text if there is one, through the
 * controller's RegisterEvent to the analytics manager. The response classes format a duration or a
 * currency amount for that report.
 */
using System;
using System.Collections.Generic;

using MelleVel.Common;
using MelleVel.DataTypes;
using MelleVel.Extensions;

using UnityEngine;
using UniRx;
using Zenject;
using TMPro;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using MelleVel.Scenes.Game.Controllers;

namespace MelleVel.Scenes.Game.Controllers
{
    public class DebugController : MonoBehaviour
    {
        #region Exact Values

        /// <summary>
        /// Starting offset of the button layout.
        /// </summary>
        public const float START_X = 5.0f;
        public const float START_Y = 60.0f;

        /// <summary>
        /// Gaps between neighbouring buttons.
        /// </summary>
        public const float SPACING_X = 3, SPACING_Y = 3;

        public const float BUTTON_WIDTH = 46, BUTTON_HEIGHT = 46;
        /// <summary>
        /// Width that DebugOption.Width returns for separators instead of BUTTON_WIDTH.
        /// </summary>
        public const float SEPRATOR_WIDTH = 5;

        #endregion

        #region Settings Properties

        private static readonly UnityEngine.Color DEFAULT_BACKGROUND_COLOR = new UnityEngine.Color(0.81f, 1.0f, 0.57f); // Light Green
        private static readonly UnityEngine.Color DEFAULT_FOREGROUND_COLOR = new UnityEngine.Color(0, 0, 0, 0.9f); // Black
        #endregion


        #region DebugButtonResponses

        /// <summary>
        /// Base for values a button can return. Subclasses must supply ToString, whose result is
        /// sent as the event data.
        /// </summary>
        public abstract class IDebugButtonResponse
        {
            public abstract override string ToString();
        }

        public class DebugButtonTimeSpanResponse : IDebugButtonResponse
        {
            protected double Value;

            /// <summary>
            /// The value is read as seconds when formatted.
            /// </summary>
            public DebugButtonTimeSpanResponse(double Value)
            {
                this.Value = Value;
            }

            public override string ToString()
            {
                return TimeSpan.FromSeconds(this.Value).ToReadableString(true);
            }
        }
        public class DebugButtonCurrencyResponse : IDebugButtonResponse
        {
            protected MelleVel.DataTypes.Currency Value;

            public DebugButtonCurrencyResponse(MelleVel.DataTypes.Currency Value)
            {
                this.Value = Value;
            }

            public override string ToString()
            {
                // A null currency is replaced by zero, so the stored value becomes zero on the
                // first formatting call.
                if (Currency.IsNull(Value))
                {
                    Value = 0;
                }
                return Value.ToString(true);
            }
        }
        #endregion
        /// <summary>
        /// It is recommended to use GetInstance 
        /// </summary>
        protected static DebugController mInstance;

        #region Singleton MonoBehaviour

        /// <summary>
        /// On first use, the prefab is instantiated through the given container so that the
        /// injected Construct method runs, and then the camera layout is refreshed. Later calls
        /// ignore the container. Unity's null check also treats a destroyed instance as missing, so
        /// a new one is created.
        /// </summary>
        public static DebugController GetInstance(Zenject.DiContainer Container)
        {
            if (mInstance == null)
            {
                mInstance = Container.InstantiatePrefabForComponent<DebugController>(MelleVel.Assets.AssetResources.Instance.DebugMenuPrefab);
                CameraResizer.Instance.RefreshLayout();
            }
            return mInstance;
        }

        /// <summary>
        /// False if no instance exists; otherwise uses activeInHierarchy, so an inactive parent
        /// also counts as not visible.
        /// </summary>
        public static bool IsVisible
        {
            get
            {
                if (mInstance == null)
                {
                    return false;
                }
                else
                {
                    return mInstance.gameObject.activeInHierarchy;
                }
            }
        }
        #endregion
        public TextMeshProUGUI LabelVersion;
        public TextMeshProUGUI LabelSkippedTime;
        public RectTransform Container;

        public TMP_FontAsset DefaultFont;
        public Sprite DefaultButtonSprite;

        #region Direct Access

        /// <summary>
        /// Zenject method injection, run when GetInstance instantiates the prefab through the
        /// container; every manager field below depends on it.
        /// </summary>
        [Inject]
        public void Construct(MelleVel.SpecialOffers.Sale2xFirstPurchaseManager sale2xFirstPurchaseManager, MelleVel.DestinationEvent.DestinationEventManager destinationEventManager, MelleVel.Localization.LocalizationManager localizationManager, MelleVel.Settings.GameSettingsManager gameSettingsManager, MelleVel.State.PlayerStateManager playerStateManager, MelleVel.Dependency.DependencyManager dependencyManager, MelleVel.Persisting.AnalyticsManager analyticsManager, MelleVel.Persisting.FirebaseManager firebaseManager, MelleVel.Server.ServerManager serverManager, StageManager stageManager, MelleVel.GameTime.TimeManager timeManager, MelleVel.Persisting.AdsManager adsManager, GameScene gameScene)
        {
            Sale2xFirstPurchaseManager = sale2xFirstPurchaseManager;
            DestinationEventManager = destinationEventManager;
            LocalizationManager = localizationManager;
            GameSettingsManager = gameSettingsManager;
            PlayerStateManager = playerStateManager;
            DependencyManager = dependencyManager;
            AnalyticsManager = analyticsManager;
            FirebaseManager = firebaseManager;
            ServerManager = serverManager;
            StageManager = stageManager;
            TimeManager = timeManager;
            AdsManager = adsManager;
            this.GameScene = gameScene;
        }
        protected MelleVel.SpecialOffers.Sale2xFirstPurchaseManager Sale2xFirstPurchaseManager;
        protected MelleVel.DestinationEvent.DestinationEventManager DestinationEventManager;
        protected MelleVel.Localization.LocalizationManager LocalizationManager;
        protected MelleVel.Settings.GameSettingsManager GameSettingsManager;
        protected MelleVel.State.PlayerStateManager PlayerStateManager;
        protected MelleVel.Dependency.DependencyManager DependencyManager;
        protected MelleVel.Persisting.AnalyticsManager AnalyticsManager;
        protected MelleVel.Persisting.FirebaseManager FirebaseManager;
        protected MelleVel.Server.ServerManager ServerManager;
        protected StageManager StageManager;
        protected MelleVel.GameTime.TimeManager TimeManager;
        protected MelleVel.Persisting.AdsManager AdsManager;
        /// <summary>
        /// Null when the adapter is of another type.
        /// </summary>
        protected MelleVel.Monetization.NativeAds.NativeAdsAdapter NativeAdsAdapter
        {
            get
            {
                return AdsManager.NativeAdsAdapter as MelleVel.Monetization.NativeAds.NativeAdsAdapter;
            }
        }
        protected GameScene GameScene;
        #endregion


        protected float ContinuousCallBackThreshold = 1; // seconds

        protected Action ContinuousCallBack;
        protected bool MouseDown;
        protected float TimeMouseDown;
        protected bool DrawOnNextFrame;

        #region Data structures

        /// <summary>
        /// Options keyed by string, so adding an option under an existing key replaces the earlier
        /// one.
        /// </summary>
        protected Dictionary<String, DebugOption> _DebugOptions = new Dictionary<string, DebugOption>();
        #endregion


        public class DebugOption
        {
            /// <summary>
            /// Created on first access, so an option built without a caption still has a property,
            /// whose value is null.
            /// </summary>
            public ReactiveProperty<string> Caption
            {
                get
                {
                    if (mCaption == null)
                    {
                        mCaption = new ReactiveProperty<string>();
                    }
                    return mCaption;
                }
            }

            protected ReactiveProperty<string> mCaption;
            protected Func<string> CaptionProvider { get; set; }
            protected Func<UnityEngine.Color> ColorProvider { get; set; }
            public ReactiveProperty<UnityEngine.Color> TextColor
            {
                get
                {
                    if (mTextColor == null)
                    {
                        mTextColor = new ReactiveProperty<UnityEngine.Color>(DEFAULT_FOREGROUND_COLOR);
                    }
                    return mTextColor;
                }
            }
            protected ReactiveProperty<UnityEngine.Color> mTextColor;

            public ReactiveProperty<UnityEngine.Color> Color
            {
                get
                {
                    if (mColor == null)
                    {
                        mColor = new ReactiveProperty<UnityEngine.Color>(DEFAULT_BACKGROUND_COLOR);
                    }
                    return mColor;
                }
            }
            protected ReactiveProperty<UnityEngine.Color> mColor;

            public Action CallBack
            {
                get;
                protected set;
            }

            public Func<IDebugButtonResponse> CallBackWithResponse
            {
                get;
                protected set;
            }
            public UnityEngine.Vector2 Position
            {
                get;
                protected set;
            }
            public bool IsSeprator
            {
                get;
                protected set;
            }

            public float Width
            {
                get
                {
                    if (!IsSeprator)
                    {
                        return DebugController.BUTTON_WIDTH;
                    }
                    else
                    {
                        return DebugController.SEPRATOR_WIDTH;
                    }
                }
            }

            public DebugController Controller;
            public RectTransform Button;

            /// <summary>
            /// Only the arguments that are not null are applied. CallBackWithOption is assigned
            /// after CallBack and replaces it, wrapping the option itself. Any provider makes the
            /// option layout-aware, so RefreshLayout runs at the end and the provider's result
            /// overwrites a Caption or Color given here. Passing null for IsSeprator keeps it
            /// false.
            /// </summary>
            public DebugOption(string Caption = null, Func<string> CaptionProvider = null, UnityEngine.Vector2? Position = null, bool? IsSeprator = false, UnityEngine.Color? Color = null, UnityEngine.Color? TextColor = null, Action CallBack = null, Func<IDebugButtonResponse> CallBackWithResponse = null, Action<DebugOption> CallBackWithOption = null, Func<UnityEngine.Color> ColorProvider = null)
            {
                if (Caption != null)
                {
                    this.mCaption = new ReactiveProperty<string>(Caption);
                }
                bool isLayoutAware = false;
                if (CaptionProvider != null)
                {
                    this.CaptionProvider = CaptionProvider;
                    isLayoutAware = true;
                }
                if (ColorProvider != null)
                {
                    this.ColorProvider = ColorProvider;
                    isLayoutAware = true;
                }
                if (Position != null)
                {
                    this.Position = Position.Value;
                }
                if (IsSeprator != null)
                {
                    this.IsSeprator = IsSeprator.Value;
                }
                if (Color != null)
                {
                    this.mColor = new ReactiveProperty<UnityEngine.Color>(Color.Value);
                }
                if (TextColor != null)
                {
                    this.mTextColor = new ReactiveProperty<UnityEngine.Color>(TextColor.Value);
                }
                if (CallBack != null)
                {
                    this.CallBack = CallBack;
                }
                if (CallBackWithResponse != null)
                {
                    this.CallBackWithResponse = CallBackWithResponse;
                }
                if (CallBackWithOption != null)
                {
                    // The closure captures this option, so the handler receives the option that
                    // was pressed.
                    this.CallBack = () => { CallBackWithOption.Trigger(this); };
                }
                if (isLayoutAware)
                {
                    this.RefreshLayout();
                }
            }

            /// <summary>
            /// Copies the caption, position, separator flag, colours and plain callback only.
            /// CallBackWithResponse, the providers, Controller and Button are left as they were.
            /// Reading Options.Caption creates its property if it is missing.
            /// </summary>
            public void Override(DebugOption Options)
            {
                this.Caption.Value = Options.Caption.Value;
                this.Position = Options.Position;
                this.IsSeprator = Options.IsSeprator;
                this.Color.Value = Options.Color.Value;
                this.TextColor.Value = Options.TextColor.Value;
                this.CallBack = Options.CallBack;
            }

            /// <summary>
            /// Safe to call repeatedly; it only pulls fresh values from whichever providers are
            /// set.
            /// </summary>
            public void RefreshLayout()
            {
                if (CaptionProvider != null)
                {
                    this.Caption.Value = CaptionProvider();
                }
                if (ColorProvider != null)
                {
                    this.Color.Value = ColorProvider();
                }
            }

            /// <summary>
            /// The plain callback takes precedence; the response callback runs only when no plain
            /// callback exists. Controller must be assigned before a press, because it is used
            /// right after either callback.
            /// </summary>
            public void SendCallBack()
            {
                if (CallBack != null)
                {
                    CallBack.Trigger();
                    Controller.RegisterEvent(Caption.Value);
                }
                else if (CallBackWithResponse != null)
                {
                    IDebugButtonResponse Response = CallBackWithResponse();
                    Controller.RegisterEvent(Caption.Value, Response);
                }
            }
        }

        /// <summary>
        /// The button caption becomes the debug event name.
        /// </summary>
        private void RegisterEvent(string Event)
        {
            AnalyticsManager.SendDebugEvent(Event);
        }

        private void RegisterEvent(string Event, IDebugButtonResponse Data)
        {
            // The response's ToString supplies the formatted value sent alongside the caption.
            AnalyticsManager.SendDebugEvent(Event, Data.ToString());
        }
    }
}
