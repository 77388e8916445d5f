/*
 * Hides game objects for a while and restores them all on Release. A plain object is deactivated
 * and remembered. An object carrying GameInterfaceBasedVisibility is hidden through
 * SetOverrideActive(false) instead, and the returned disposable is kept in a CompositeDisposable
 * so that clearing it ends the override. The lists are created lazily, and the release steps read
 * the backing fields so an unused list is never allocated.
 */
using System.Collections.Generic;
using DG.Tweening;
using MelleVel.Extensions;
using MelleVel.Scenes.Game.Elements;
using ModestTree;
using UniRx;
using UnityEngine;

namespace MelleVel.Common
{
    public class ComponentVisibilityContainer
    {
        public List<GameObject> mGameObjectContainers;
        public List<Behaviour>  mComponentContainers;

        public List<GameObject> GameObjectContainers
        {
            get
            {
                if (mGameObjectContainers == null)
                {
                    mGameObjectContainers = new List<GameObject>();
                }
                return mGameObjectContainers;
            }
        }

        public List<Behaviour> ComponentContainers
        {
            get
            {
                if (mComponentContainers == null)
                {
                    mComponentContainers = new List<Behaviour>();
                }
                return mComponentContainers;
            }
        }

        public CompositeDisposable mInterfaceComponentContainers;

        public CompositeDisposable InterfaceComponentContainers
        {
            get
            {
                if (mInterfaceComponentContainers == null)
                {
                    mInterfaceComponentContainers = new CompositeDisposable();
                }
                return mInterfaceComponentContainers;
            }
        }

        public void Add(params GameObject[] Components)
        {
            Components.ForEach(Add);
        }

        public void Add(List<GameObject> Components)
        {
            Components.ForEach(Add);
        }

        public void Add(GameObject Element)
        {
            if (Element == null) return;
            // Null and already inactive objects are skipped, so Release only reactivates objects
            // this container hid.
            if (Element.activeSelf == false) return;

            // Objects with GameInterfaceBasedVisibility are not deactivated here; the override
            // disposable governs their visibility.
            var Interface = Element.GetComponent<GameInterfaceBasedVisibility>();
            if (Interface == null)
            {
                Element.SetActiveOptimized(false);
                GameObjectContainers.Add(Element);
            }
            else
            {
                Add(Interface);
            }
        }

        public void Add(params GameInterfaceBasedVisibility[] Components)
        {
            Components.ForEach(Add);
        }

        public void Add(GameInterfaceBasedVisibility Element)
        {
            if (Element == null) return;
            // Unlike the GameObject overload, an element passed directly is not checked for being
            // active.
            InterfaceComponentContainers.Add(Element.SetOverrideActive(false));
        }

        public void Release()
        {
            ReleaseGameObjects();
            ReleaseComponents();
            ReleaseInterfaces();
        }

        protected void ReleaseGameObjects()
        {
            if (mGameObjectContainers == null) return;

            GameObjectContainers.ForEach(Element =>
            {
                Element.SetActiveOptimized(true);
            });
            GameObjectContainers.Clear();
        }

        protected void ReleaseComponents()
        {
            if (mComponentContainers == null) return;
            // Re-enables whatever Behaviours were put into the public list; nothing in this class
            // adds to it.
            ComponentContainers.ForEach(Element =>
            {
                Element.enabled = true;
            });
            ComponentContainers.Clear();
        }

        protected void ReleaseInterfaces()
        {
            if (mInterfaceComponentContainers == null) return;
            // UniRx's CompositeDisposable.Clear disposes every item and leaves the collection
            // usable, which ends each visibility override.
            InterfaceComponentContainers.Clear();
        }
    }
}
