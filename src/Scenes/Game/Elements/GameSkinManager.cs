/*
 * Chooses the active game skin and, when visiting a location, replaces the background under this
 * object with that skin's background. CurrentSkin is resolved once: it uses the location manager's
 * visiting skin while visiting and DefaultSkin otherwise. Start publishes the skin through the
 * reactive property and runs RefreshSkin, which acts only once per instance.
 */
using MelleVel.DestinationEvent.Elements;
using MelleVel.Location;
using UnityEngine;
using UniRx;
using Zenject;
using MelleVel.Extensions;
using MelleVel.DestinationEvent;

namespace MelleVel.Scenes.Game.Elements
{
    public class GameSkinManager : MonoBehaviour
    {
        public GameSkin DefaultSkin;

        protected GameSkin mCurrentSkin;
        protected ReactiveProperty<GameSkin> mCurrentSkinReactive;
        protected bool AlreadyRefreshed = false;
        protected DiContainer DiContainer;
        protected DestinationEventManager DestinationEventManager;
        protected GameScene GameScene;
        protected LocationManager LocationManager;
        public static GameSkinManager Instance { get; protected set; }

        public void Awake()
        {
            // The static Instance points at the most recently awakened manager.
            Instance = this;
        }
        public GameSkin CurrentSkin
        {
            get
            {
                // The choice is cached, so a later change in visiting state does not change the
                // skin this instance reports.
                if (mCurrentSkin == null)
                {
                    if (LocationManager.IsVisiting)
                        mCurrentSkin = LocationManager.VisitingSkin;
                    else
                        mCurrentSkin = DefaultSkin;
                }
                return mCurrentSkin;
            }
        }
        public ReactiveProperty<GameSkin> CurrentSkinReactive
        {
            get
            {
                if (mCurrentSkinReactive == null)
                {
                    mCurrentSkinReactive = new ReactiveProperty<GameSkin>(CurrentSkin);
                }
                return mCurrentSkinReactive;
            }
        }
        public GameBackground CurrentBackground
        {
            get
            {
                // Searched anew on each read, so it finds whichever background is currently a
                // child.
                var Background = GetComponentInChildren<GameBackground>();
                return Background;
            }
        }
        public void Start()
        {
            CurrentSkinReactive.Value = CurrentSkin;
            if (CurrentSkin != null)
            {
                RefreshSkin();
            }
        }
        public void RefreshSkin()
        {
            // Guards against a second run, which would replace the background again.
            if (AlreadyRefreshed == true)
                return;
            AlreadyRefreshed = true;

            // When not visiting, the background already placed under this object is kept.
            if (LocationManager.IsVisiting)
            {
                var CurrentBackground = GetComponentInChildren<GameBackground>();
                if (CurrentBackground != null)
                {
                    // Destroy takes effect at the end of the frame, so deactivating first hides
                    // the old background at once. It also drops it from GetComponentInChildren,
                    // which skips inactive objects by default.
                    CurrentBackground.gameObject.SetActive(false);
                    Destroy(CurrentBackground.gameObject);
                }

                // Instantiated through the DiContainer so the new background's components are
                // injected, then parented under this manager.
                CurrentBackground = DiContainer.InstantiatePrefabForComponent<GameBackground>(CurrentSkin.Background);
                CurrentBackground.transform.SetParent(transform);
                if (GameScene != null)
                {
                    // Refreshes the interface-based components and switches back to Gameplay, so
                    // the objects in the new background take their visibility and sprites for that
                    // interface.
                    GameScene.RefreshGameInterfaceBased();
                    GameScene.SwitchInterface(GameInterfaceType.Gameplay);
                }
            }
        }

        [Inject]
        public void Construct
            (DiContainer diContainer,
            DestinationEventManager destinationEventManager,
            GameScene gameScene,
            LocationManager locationManager
            )
        {
            DiContainer = diContainer;
            DestinationEventManager = destinationEventManager;
            GameScene = gameScene;
            LocationManager = locationManager;
        }
    }
}
