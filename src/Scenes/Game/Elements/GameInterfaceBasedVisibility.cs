/*
 * Shows or hides its GameObject according to the current game interface and the location being
 * visited. The result is stored in DefaultActive and can be overridden by a stack of disposable
 * locks from SetOverrideActive. The most recently added lock that is still alive decides
 * visibility. Applying visibility happens once immediately on the first refresh and otherwise on
 * the next frame. Several refreshes in one frame therefore collapse into one. Every step first
 * checks that the object and the injected GameScene still exist.
 */
using MelleVel.Extensions;
using MelleVel.Location;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UniRx;
using System.Linq;
using Zenject;

namespace MelleVel.Scenes.Game.Elements
{
    public class GameInterfaceBasedVisibility : MonoBehaviour
    {
        public bool GameplayMode = false;
        public bool PlantingMode = false;
        public bool MenuMode = false;
        public bool HarvestingMode = false;
        public bool FriendsMode = false;
        public bool PopupCropCollectionMode = false;
        public bool PopupGrowGoalsMode = false;
        public bool PopupCrateOpen = false;
        public bool OtherMode = false;
        public bool InstantHarvestMode = false;
        public bool HideWhenVisitingDestination = false;
        public bool HideWhenVisitingEvent = false;
        public bool HideWhenVisitingBoulder = false;
        public bool DevelopmentOnly = false;
        public bool PlotUpgradesMode = false;
        /// <summary>
        /// Created lazily through VisibleOverrides; read directly in RefreshVisibleInternal to
        /// avoid allocating the list just to test it.
        /// </summary>
        protected List<GameInterfaceBasedVisibilityLock> mVisibleOverrides;

        protected bool DefaultActive = false;
        private bool IsInitialized = false;
        protected IDisposable ActiveRoutine;
        protected LocationManager LocationManager;
        protected GameScene GameScene;

        protected List<GameInterfaceBasedVisibilityLock> VisibleOverrides
        {
            get
            {
                if (mVisibleOverrides == null)
                {
                    mVisibleOverrides = new List<GameInterfaceBasedVisibilityLock>();
                }
                return mVisibleOverrides;
            }
        }

        /// <summary>
        /// The caller owns the returned lock and must dispose it to give up the override. Disposing
        /// runs ReleaseOverrideActive.
        /// </summary>
        public IDisposable SetOverrideActive(bool Value)
        {
            var Lock = new GameInterfaceBasedVisibilityLock(this, Value);
            VisibleOverrides.Add(Lock);
            RefreshVisibility();
            return Lock;
        }

        protected void ReleaseOverrideActive(GameInterfaceBasedVisibilityLock Lock)
        {
            // The Contains check makes a second Dispose of the same lock harmless apart from
            // another refresh.
            if (VisibleOverrides.Contains(Lock))
            {
                VisibleOverrides.Remove(Lock);
            }
            RefreshVisibility();
        }

        public void SetActive(bool Value)
        {
            // Calls that arrive before injection or after destruction are dropped, and
            // DefaultActive is not updated by them.
            if (CheckDependency() == false)
                return;

            DefaultActive = Value;
            RefreshVisibility();
        }

        public void OnInterfaceChanged(GameInterfaceType Interface)
        {
            SetActive(HasInterface(Interface));
        }

        protected void RefreshVisibility()
        {
            if (CheckDependency() == false)
                return;

            // The first refresh applies visibility at once, so the object starts in the right
            // state. It still falls through and schedules the next-frame pass as well.
            if (IsInitialized == false)
            {
                IsInitialized = true;
                RefreshVisibleInternal();
            }
            // Cancelling the pending subscription before scheduling means only the last refresh
            // request in a frame is applied. AddTo ties the subscription to this object, so it is
            // disposed when the object is destroyed.
            ActiveRoutine.SafeDispose();
            ActiveRoutine = Observable.NextFrame()
                .Subscribe(_ => { RefreshVisibleInternal(); })
                .AddTo(this);
        }
        protected void RefreshVisibleInternal()
        {
            if (CheckDependency() == false)
                return;

            // Locks win over DefaultActive. For example, locks added as [show, hide] hide the
            // object; disposing the hide lock shows it again.
            if (mVisibleOverrides != null && VisibleOverrides.Count > 0)
            {
                var OverrideModifier = VisibleOverrides.LastOrDefault();
                gameObject.SetActiveOptimized(OverrideModifier.ForceShow);
            }
            else
            {
                gameObject.SetActiveOptimized(DefaultActive);
            }
        }
        protected bool HasInterface(GameInterfaceType InterfaceType)
        {
            // The hide conditions are checked before any mode flag, so DevelopmentOnly, or a
            // matching visit state, hides the object in every interface.
            if (DevelopmentOnly)
                return false;
            if (HideWhenVisitingDestination && LocationManager.IsVisiting)
                return false;
            if (HideWhenVisitingEvent && LocationManager.IsVisitingEvent)
                return false;
            if (HideWhenVisitingBoulder && LocationManager.IsVisitingBoulder)
                return false;

            // Only the exact interface whose flag is set returns true; for example, Planting shows
            // the object only when PlantingMode is set.
            if (InterfaceType == GameInterfaceType.Gameplay && GameplayMode)
                return true;
            if (InterfaceType == GameInterfaceType.Planting && PlantingMode)
                return true;
            if (InterfaceType == GameInterfaceType.Menu && MenuMode)
                return true;
            if (InterfaceType == GameInterfaceType.Harvesting && HarvestingMode)
                return true;
            if (InterfaceType == GameInterfaceType.Friends && FriendsMode)
                return true;
            if (InterfaceType == GameInterfaceType.PopupCropCollection && PopupCropCollectionMode)
                return true;
            if (InterfaceType == GameInterfaceType.PopupGrowGoals && PopupGrowGoalsMode)
                return true;
            if (InterfaceType == GameInterfaceType.PopupOpenCrate && PopupCrateOpen)
                return true;
            if (InterfaceType == GameInterfaceType.Other && OtherMode)
                return true;
            if (InterfaceType == GameInterfaceType.InstantHarvest && InstantHarvestMode)
                return true;
            if (InterfaceType == GameInterfaceType.PlotUpgrades && PlotUpgradesMode)
                return true;

            return false;
        }
        protected bool CheckDependency()
        {
            // Unity's overloaded equality reports destroyed objects as null, so this catches calls
            // on a destroyed component. GameScene stays null until Construct runs.
            if (this == null)
                return false;
            if (gameObject == null)
                return false;
            if (GameScene == null)
                return false;
            if (GameScene.gameObject == null)
                return false;
            return true;
        }

        #region Dependency Injection

        [Inject]
        public void Construct
            (LocationManager locationManager
            , GameScene GameScene
            )
        {
            LocationManager = locationManager;
            this.GameScene = GameScene;
        }

        #endregion Dependency Injection

        /// <summary>
        /// A token for one override: it holds the requested visibility and removes itself from its
        /// owner when disposed.
        /// </summary>
        protected class GameInterfaceBasedVisibilityLock : IDisposable
        {
            protected GameInterfaceBasedVisibility Container;

            public bool ForceShow;
            public GameInterfaceBasedVisibilityLock(GameInterfaceBasedVisibility Container, bool ForceShow)
            {
                this.Container = Container;
                this.ForceShow = ForceShow;
            }
            public void Dispose()
            {
                Container.ReleaseOverrideActive(this);
            }
        }
    }
}
