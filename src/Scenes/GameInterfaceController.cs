/*
 * Tracks which game interface is shown and pushes each change to visibility and sprite components
 * found under RootElements. SwitchInterface is the entry point. On its first real change it
 * registers these components, then it plays a switch sound, updates the reactive value, notifies
 * every registered component, and marks the scene unstable until the frame ends.
 * RefreshGameInterfaceBased can be called later to register components added since, and each one
 * gets the current interface at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using MelleVel.Scenes.Game.Elements;
using UnityEngine;
using MelleVel.Sound;
using MelleVel.Scenes.Base;
using MelleVel.Extensions;
using ModestTree;

namespace MelleVel.Scenes
{
    namespace Game
    {
        public abstract class GameInterfaceController : BaseScene
        {
            protected List<GameInterfaceBasedVisibility> GameInterfaceBasedVisibility
            {
                get
                {
                    if (mGameInterfaceBasedVisibility == null)
                    {
                        mGameInterfaceBasedVisibility = new List<GameInterfaceBasedVisibility>();
                    }
                    return mGameInterfaceBasedVisibility;
                }
            }
            protected List<GameInterfaceBasedSprite> GameInterfaceBasedSprite
            {
                get
                {
                    if (mGameInterfaceBasedSprite == null)
                    {
                        mGameInterfaceBasedSprite = new List<GameInterfaceBasedSprite>();
                    }
                    return mGameInterfaceBasedSprite;
                }
            }
            public ReactiveProperty<GameInterfaceType> GameInterface
            {
                get
                {
                    if (mGameInterface == null)
                    {
                        // Starts as Gameplay, so switching to Gameplay before any other switch
                        // returns early and registers nothing.
                        mGameInterface = new ReactiveProperty<GameInterfaceType>(GameInterfaceType.Gameplay);
                    }
                    return mGameInterface;
                }
            }
            public bool IsUnstable { get; private set; }

            List<GameInterfaceBasedVisibility> mGameInterfaceBasedVisibility;
            List<GameInterfaceBasedSprite> mGameInterfaceBasedSprite;
            ReactiveProperty<GameInterfaceType> mGameInterface;
            /// <summary>
            /// Set once and never cleared, so the automatic scan runs only on the first effective
            /// switch.
            /// </summary>
            bool IsGameInterfaceInitialized;

            /// <summary>
            /// Not assigned in this class; it must be set before SwitchInterface runs with a new
            /// interface, or the sound call throws.
            /// </summary>
            protected SoundManager SoundManager;

            protected void InitializeGameInterfaces()
            {
                if (IsGameInterfaceInitialized)
                {
                    return;
                }
                IsGameInterfaceInitialized = true;

                RefreshGameInterfaceBased();
            }

            public void RefreshGameInterfaceBased()
            {
                RootElements.GetComponentsInChildren<GameInterfaceBasedVisibility>(true).ForEach((Component) =>
                {
                    // Contains stops a component from being added twice when the scan repeats.
                    if (!GameInterfaceBasedVisibility.Contains(Component))
                    {
                        GameInterfaceBasedVisibility.Add(Component);
                        Component.OnInterfaceChanged(GameInterface.Value);
                    }
                });

                RootElements.GetComponentsInChildren<GameInterfaceBasedSprite>(true).ForEach((Component) =>
                {
                    if (!GameInterfaceBasedSprite.Contains(Component))
                    {
                        GameInterfaceBasedSprite.Add(Component);
                        Component.OnInterfaceChanged(GameInterface.Value);
                    }
                });
            }

            public void SwitchInterface(GameInterfaceType CurrentInterface)
            {
                if (GameInterface.Value == CurrentInterface)
                {
                    return;
                }
                IsUnstable = true;

                // Runs before the value changes, so components registered here first get the old
                // interface and then the new one in the loops below.
                InitializeGameInterfaces();

                // The event name is built from the enum name; for example, switching to Gameplay
                // triggers "OnSwitchToGameplay".
                SoundManager.TriggerEvent("OnSwitchTo" + CurrentInterface.ToString(), Fabric.EventAction.PlaySound);

                // Subscribers to GameInterface are notified at this assignment, before the
                // registered components below have been updated.
                GameInterface.Value = CurrentInterface;

                GameInterfaceBasedVisibility.ForEach((Component) =>
                {
                    // Destroyed components stay in the list and read as null, so they are skipped
                    // rather than called.
                    if (Component == null)
                    {
                        return;
                    }
                    Component.OnInterfaceChanged(CurrentInterface);
                });

                GameInterfaceBasedSprite.ForEach((Component) =>
                {
                    if (Component == null)
                    {
                        return;
                    }
                    Component.OnInterfaceChanged(CurrentInterface);
                });

                StartCoroutine(Stablize());
            }

            IEnumerator Stablize()
            {
                // IsUnstable stays true until the end of the frame; after two switches in one
                // frame, the first coroutine already clears it.
                yield return new WaitForEndOfFrame();
                IsUnstable = false;
            }
        }
    }
}
