/*
 * Runs a priority queue of popups on a Unity component. Triggers that wrap a popup go into a show
 * queue, either directly or through a delayed list that Update moves over once per frame.
 * QueueUpdated first hides every visible popup flagged for hiding, then shows at most one queued
 * popup per call. When a trigger asks to hide the previous popup, all visible popups are closed
 * first by a coroutine that re-runs the queue once they are gone, unless an unclosable popup is
 * visible. Popups declared as fields of a subclass are found by reflection in Initialize, and
 * other popup types are instantiated on demand from prefabs through the injected Zenject
 * container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelleVel.Assets;
using MelleVel.Common.Base;
using MelleVel.Extensions;
using ModestTree;
using UnityEngine;
using Zenject;

namespace MelleVel.Base
{
    public abstract class BasePopupManager : BaseComponent
    {
        /// <summary>
        /// Triggers enqueued with DelayedExecution wait here until the next Update moves them,
        /// highest priority first, into QueuedShowPopups.
        /// </summary>
        protected List<IPopupTrigger> DelayedQueuedPopups = new List<IPopupTrigger>();
        protected List<IPopupTrigger> QueuedShowPopups    = new List<IPopupTrigger>();
        /// <summary>
        /// Shown popups in the order they appeared, so the last entry is the topmost one;
        /// LastVisiblePopup and the hide step both read from the end.
        /// </summary>
        protected List<IPopupTrigger> VisiblePopups       = new List<IPopupTrigger>();
        protected List<IPopupTrigger> QueuedHidePopups    = new List<IPopupTrigger>();

        public List<BasePopup>        Popups;
        public bool                   QueueUpdating;
        protected Dictionary<Type, BasePopup> PopupCollection;

        protected BasePopupManager() {}

        protected List<IPopupTrigger> ClosablePopups
        {
            
            // Reads only the popup's own IsAutoHideTriggerAllowed and ignores a trigger's
            // OverrideAutoHideAllowed, unlike CheckIfUnclosable.
            get { return VisiblePopups.Where(p => p.Popup != null && p.Popup.IsAutoHideTriggerAllowed).ToList(); }
        }

        public bool HasUnclosablePopup
        {
            
            get { return VisiblePopups.Any(CheckIfUnclosable); }
        }

        public bool IsVisible
        {
            
            get { return VisiblePopups.Count > 0; }
        }

        public BasePopup LastVisiblePopup
        {
            
            get
            {
                var Popup = VisiblePopups.LastOrDefault();
                if (Popup != null && Popup.Popup != null)
                    return Popup.Popup;
                return null;
            }
        }

        
        /// <summary>
        /// Collects the values of every public field on the concrete subclass whose type derives
        /// from BasePopup, then hands each popup this manager.
        /// </summary>
        public void Initialize()
        {
            Popups = GetType().GetFields().Where(x => x.FieldType.IsSubclassOf(typeof(BasePopup))).
                Select(x => (BasePopup)x.GetValue(this)).ToList();
            Popups.ForEach(Popup => Popup.Initialize(this));
        }
        
        /// <summary>
        /// Both branches call OnQueued and differ only in the target list; a non-delayed trigger
        /// can be shown by the QueueUpdated call below, while a delayed one waits for Update.
        /// </summary>
        public void Enqueue(IPopupTrigger Trigger)
        {
            if (Trigger.DelayedExecution)
            {
                Trigger.Popup.OnQueued();
                DelayedQueuedPopups.Add(Trigger);
            }
            else
            {
                Trigger.Popup.OnQueued();
                QueuedShowPopups.Add(Trigger);
            }
            QueueUpdated();
        }


        /// <summary>
        /// Only flags the trigger; the hide happens when QueueUpdatedInternal finds the flag, and a
        /// still-queued trigger with the flag is dropped without ever being shown.
        /// </summary>
        public void Dequeue(IPopupTrigger Trigger)
        {
            Trigger.QueuedHide = true;
            QueueUpdated();
        }

        
        /// <summary>
        /// Flags only the most recent queued entry and the most recent visible entry for this
        /// popup, so an earlier duplicate trigger stays untouched, and runs the queue only if
        /// something was flagged.
        /// </summary>
        public void Dequeue(BasePopup Popup)
        {
            var IsQueueUpdated = false;

            var QueuedPopup = QueuedShowPopups.LastOrDefault(x => x.Popup == Popup);
            if (QueuedPopup != null)
            {
                QueuedPopup.QueuedHide = true;
                IsQueueUpdated         = true;
            }

            var VisiblePopup = VisiblePopups.LastOrDefault(x => x.Popup == Popup);
            if (VisiblePopup != null)
            {
                VisiblePopup.QueuedHide = true;
                IsQueueUpdated          = true;
            }

            if (IsQueueUpdated == true)
                QueueUpdated();
        }

        public void Update()
        {
            // The queue runs before delayed triggers are moved, so a delayed trigger is first
            // considered on a later QueueUpdated call.
            QueueUpdated();

            if (DelayedQueuedPopups.Count > 0)
            {
                // OrderByDescending is stable, so triggers with equal priority keep their enqueue
                // order.
                DelayedQueuedPopups.OrderByDescending(x => x.Priority).ForEach(Element => QueuedShowPopups.Add(Element));
                DelayedQueuedPopups.Clear();
            }
        }

        /// <summary>
        /// Guards against reentry: calls made by the hooks run inside the queue step return at once
        /// instead of nesting.
        /// </summary>
        public void QueueUpdated()
        {
            if (QueueUpdating == true)
                return;
            QueueUpdating = true;
            QueueUpdatedInternal();
            QueueUpdating = false;
        }

        protected void QueueUpdatedInternal()
        {

            if (VisiblePopups.Count > 0)
            {
                // Hides the most recently shown flagged popup and recurses, so all flagged visible
                // popups are hidden, newest first, before any new popup is considered.
                var HidePopup = VisiblePopups.Where(x => x.QueuedHide).LastOrDefault();
                if (HidePopup != null)
                {
                    var Popup = HidePopup.Popup;
                    OnPopupHide(Popup);
                    Popup.IsVisible = false;
                    Popup.SetActiveOptimized(false);
                    VisiblePopups.Remove(HidePopup);
                    QueueUpdatedInternal();
                    return;
                }
            }

            if (QueuedShowPopups.Count > 0)
            {
                // Takes the highest Priority, earliest queued on ties. Example: a Force trigger on
                // a popup of priority 70 reports 1070 and beats an unforced trigger at 100.
                var ShowPopup          = QueuedShowPopups.OrderByDescending(x => x.Priority).FirstOrDefault();
                var VisiblePopupsCount = VisiblePopups.Count;
                if (HasUnclosablePopup)
                {
                    // While an unclosable popup is visible, priority is ignored and the first
                    // queued trigger that does not hide previous popups is taken; if there is
                    // none, nothing is shown.
                    ShowPopup = QueuedShowPopups.Where(x => !x.HidePreviousPopupOnShow).FirstOrDefault();
                }

                if (VisiblePopupsCount > 0 && ShowPopup != null && ShowPopup.HidePreviousPopupOnShow)
                {
                    // The callback re-enters QueueUpdatedInternal directly, outside the
                    // QueueUpdating guard, once the screen is empty; it is never called if an
                    // unclosable popup remains.
                    HideAllPopups(() =>
                    {
                        QueueUpdatedInternal();
                    });
                    return;
                }

                if (ShowPopup != null)
                {
                    // The trigger leaves the queue even when flagged for hiding, so such a popup
                    // gets OnDequeued but is never made visible.
                    QueuedShowPopups.Remove(ShowPopup);
                    ShowPopup.Popup.OnDequeued();
                    if (!ShowPopup.QueuedHide)
                    {
                        var Popup = ShowPopup.Popup;
                        // Moving the transform to the last sibling draws the popup above its
                        // siblings in the UI hierarchy.
                        Popup.transform.SetAsLastSibling();
                        OnPopupShow(Popup);
                        Popup.IsVisible = true;
                        Popup.SetActiveOptimized(true);
                        Popup.OnPopupShowed();
                        VisiblePopups.Add(ShowPopup);
                    }
                }
            }
        }

        public void HideAllPopups(Action CallBack = null)
        {
            StartCoroutine(HideAllPopupsAsync(CallBack));
        }

        /// <summary>
        /// Asks each closable visible popup to AutoHide, then polls once per frame; the loop ends
        /// only when the hide step of the queue has removed every visible trigger.
        /// </summary>
        protected IEnumerator HideAllPopupsAsync(Action CallBack = null)
        {
            ClosablePopups.ForEach(Popup => Popup.Popup.AutoHide());
            // If an unclosable popup remains, the coroutine stops here and the callback is
            // skipped.
            if (HasUnclosablePopup)
            {
                yield break;
            }

            while (VisiblePopups.Count > 0)
            {
                yield return true;
            }

            CallBack.Trigger();
        }
        
        protected virtual void OnPopupShow(BasePopup Popup)
        {
        }

        protected virtual void OnPopupHide(BasePopup Popup)
        {
        }

        #region Dynamic Popup Content


        public virtual RectTransform DynamicPopupContainer => null;
        public DiContainer DiContainer { get; protected set; }
        
        /// <summary>
        /// Caches one instance per popup type. On the first request, if a container is present, it
        /// loads the prefab from AssetResources, instantiates it under DynamicPopupContainer
        /// through DiContainer and sets its Manager. Returns null when there is no container or no
        /// prefab. It also returns null when the cached object was destroyed, because Unity's null
        /// comparison then succeeds; the entry stays, and no new instance is created.
        /// </summary>
        public T GetDynamicPopup<T>() where T : BasePopup
        {
            if (PopupCollection == null)
            {
                PopupCollection = new Dictionary<Type, BasePopup>();
            }
            var Type = typeof(T);
            if (!PopupCollection.ContainsKey(Type) && DynamicPopupContainer != null)
            {
                var Component = AssetResources.Instance.GetPopupPrefab<T>();
                if (Component != null)
                {
                    var Element = DiContainer.InstantiatePrefabForComponent<T>(Component, DynamicPopupContainer);
                    Element.Manager = this;
                    PopupCollection.Add(Type, Element);
                }
            }
            if (PopupCollection.ContainsKey(Type) && PopupCollection[Type] != null)
            {
                return PopupCollection[Type] as T;
            }

            return null;
        }
        
        #endregion

        /// <summary>
        /// Zenject method injection supplies the container that GetDynamicPopup instantiates
        /// through.
        /// </summary>
        [Inject]
        private void Construct(DiContainer diContainer)
        {
            this.DiContainer = diContainer;
        } 

        /// <summary>
        /// An explicit OverrideAutoHideAllowed on the trigger decides first; otherwise the popup's
        /// own flag does. A null trigger or popup counts as closable.
        /// </summary>
        protected bool CheckIfUnclosable(IPopupTrigger Trigger)
        {
            if (Trigger != null && Trigger.Popup != null)
            {
                if (Trigger.OverrideAutoHideAllowed.HasValue)
                {
                    return !Trigger.OverrideAutoHideAllowed.Value;
                }
                return !Trigger.Popup.IsAutoHideTriggerAllowed;
            }

            return false;
        }
    }

    /// <summary>
    /// Pairs a popup with per-request options; Priority and HidePreviousPopupOnShow fall back to
    /// the popup's own values unless set explicitly.
    /// </summary>
    public class PopupTrigger : IPopupTrigger
    {
        protected int?  mPriority;
        protected bool? mHidePreviousPopupOnShow;

        /// <summary>
        /// These are mutable static fields, not constants; AdminGiftReward has no initializer and
        /// is 0.
        /// </summary>
        public static class Priorities
        {
            public static int AdminGiftReward;
            public static int MusicBoostComplete = 110;
            public static int DailyReward        = 100;
            public static int DailyReward_Reward = 90;
            public static int SubscriptionReward = 80;
            public static int IdleIncome         = 70;
            public static int RedeemCodeReward   = 60;
            public static int NewsletterReward   = 50;
        }
        
        public PopupTrigger() {}
        
        public BasePopup Popup { get; set; }
        
        public bool Force { get; set; }
        
        /// <summary>
        /// An explicit value wins and ignores Force; otherwise Force adds 1000, so a popup priority
        /// of 110 becomes 1110.
        /// </summary>
        public int Priority
        {
            get
            {
                if (mPriority.HasValue)
                {
                    return mPriority.Value;
                }
                if (Force)
                {
                    return Popup.Priority + 1000;
                }
                return Popup.Priority;
            }

            set { mPriority = value; }
        }
        
        public bool HidePreviousPopupOnShow
        {
            get
            {
                if (mHidePreviousPopupOnShow.HasValue)
                {
                    return mHidePreviousPopupOnShow.Value;
                }
                return Popup.HidePreviousPopupOnShow;
            }
            set { mHidePreviousPopupOnShow = value; }
        }
        
        public bool QueuedHide { get; set; }
        
        public bool DelayedExecution { get; set; }
        
        public bool? OverrideAutoHideAllowed { get; set; }
    }
}
