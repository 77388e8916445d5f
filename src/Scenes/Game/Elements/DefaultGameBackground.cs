/*
 * Swaps decoration items (ride, LED, kennel, couch) in the default game background when the item
 * decoration manager asks, and restores the defaults on request. Each ReplaceableItemSetting pairs
 * one decoration type with its default object and the object now shown. Apply hands a prefab to
 * ApplyInternal, which hides the current object and then either re-enables a cached instance with
 * the same name or instantiates a new one through Zenject into the setting's container. After each
 * apply, OnDecorationApplied records the dogs container's original position and, for a kennel,
 * moves the dogs to the kennel's anchor. For rides, the truck container's local position is
 * carried over to the new vehicle, and the inherited Vehicle field is repointed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelleVel.Extensions;
using MelleVel.Location;
using Zenject;
using MelleVel.ItemDecoration;
using MelleVel.ItemDecoration.Elements;
using MelleVel.Scenes.Game.Elements.Harvest;

namespace MelleVel.Scenes.Game.Elements
{
    /// <summary>
    /// Serialized so each entry can be set up in the inspector; Active falls back to Default while
    /// no replacement has been applied.
    /// </summary>
    [Serializable]
    public class ReplaceableItemSetting
    {
        public ItemDecorationType ItemType;
        public Transform Container;
        public GameObject Default;
        protected GameObject mActive;
        /// <summary>
        /// Reading Active never gives the cleared backing field: after mActive is set to null,
        /// Active returns Default again.
        /// </summary>
        public GameObject Active
        {
            get
            {
                if (mActive == null)
                    return Default;
                return mActive;
            }
            set
            {
                mActive = value;
            }
        }

        /// <summary>
        /// Does nothing when the default is already showing; otherwise it hides the replacement,
        /// shows the default and clears mActive. The replacement is only deactivated, so it can be
        /// reused later.
        /// </summary>
        public void RestoreDefault()
        {
            if (Active != Default)
            {
                Active.SetActiveOptimized(false);
                Default.SetActiveOptimized(true);
                Active = null;
            }
        }
    }

    /// <summary>
    /// Registers itself with the decoration manager while enabled. ObjectsCache keeps every
    /// instantiated decoration so that switching back to an item reuses it instead of instantiating
    /// it again.
    /// </summary>
    public class DefaultGameBackground : GameBackground, IItemDecorationController
    {
        public ReplaceableItemSetting[] ReplaceableItems;
        public List<GameObject> ObjectsCache = new List<GameObject>();
        public Transform DogsContainer;

        /// <summary>
        /// Empty until the first decoration is applied; it then holds the dogs container's position
        /// from before any kennel moved it.
        /// </summary>
        protected Nullable<Vector3> DefaultDogsContainerPosition;

        protected DiContainer DiContainer;
        protected ItemDecorationManager ItemDecorationManager;
        /// <summary>
        /// Builds a new array of the four decoration types on each read.
        /// </summary>
        public ItemDecorationType[] SupportedTypes
        {
            get
            {
                return new ItemDecorationType[] {
                    ItemDecorationType.Ride,
                    ItemDecorationType.LED,
                    ItemDecorationType.Kennel,
                    ItemDecorationType.Couch
                };
            }
        }

        public void OnEnable()
        {
            ItemDecorationManager.RegisterController(this);
        }
        public void OnDisable()
        {
            ItemDecorationManager.UnregisterController(this);
        }
        /// <summary>
        /// For a ride, the local position of the "[Container] Truck" child is read from the vehicle
        /// showing now and then written onto the same child of the new vehicle. This keeps that
        /// container in place across the swap.
        /// </summary>
        public void Apply(RemoteDecorationItem Object, ItemDecorationType ItemType)
        {
            switch (ItemType)
            {
                case ItemDecorationType.Ride:
                    {
                        var ReplacableItem = GetReplaceableItem(ItemDecorationType.Ride);
                        var ActiveVehcicle = ReplacableItem.Active;
                        var Container = ActiveVehcicle.transform.Find("[Container] Truck");
                        var SavedLocalPosition = Container.localPosition;
                        var InvokedObject = ApplyInternal(ItemType, ReplacableItem, Object.CloneObject);
                        // ApplyInternal returns null when there is no source object or the same
                        // item is already active; the current Vehicle is then left unchanged.
                        if (InvokedObject == null)
                            break;
                        // Vehicle is the field inherited from GameBackground, so other code
                        // reading it gets the newly shown ride.
                        Vehicle = InvokedObject.GetComponentInChildren<HarvestVehicle>();
                        Vehicle.transform.Find("[Container] Truck").localPosition = SavedLocalPosition;
                        break;
                    }
                default:
                    {
                        ApplyInternal(ItemType, GetReplaceableItem(ItemType), Object.CloneObject);
                        break;
                    }
            }
        }
        /// <summary>
        /// Restoring a ride copies the truck container position back onto the default vehicle, as
        /// Apply does in the other direction. Other types use the setting's own RestoreDefault.
        /// </summary>
        public void RestoreDefault(ItemDecorationType itemType)
        {
            switch(itemType)
            {
                case ItemDecorationType.Ride:
                    {
                        var ReplacableItem = GetReplaceableItem(ItemDecorationType.Ride);
                        var ActiveVehcicle = ReplacableItem.Active;
                        if (ReplacableItem.Active != ReplacableItem.Default)
                        {
                            var Container = ActiveVehcicle.transform.Find("[Container] Truck");
                            var SavedLocalPosition = Container.localPosition;
                            ReplacableItem.Active.SetActiveOptimized(false);
                            ReplacableItem.Default.SetActiveOptimized(true);
                            ReplacableItem.Active = null;
                            Vehicle = ReplacableItem.Default.GetComponentInChildren<HarvestVehicle>();
                            Vehicle.transform.Find("[Container] Truck").localPosition = SavedLocalPosition;
                        }
                        break;
                    }
                default:
                    {
                        var ReplacableItem = GetReplaceableItem(itemType);
                        ReplacableItem.RestoreDefault();
                        // The dogs container is reset only when the Kennel is restored.
                        if (itemType == ItemDecorationType.Kennel && DefaultDogsContainerPosition.HasValue)
                        {
                            DogsContainer.position = DefaultDogsContainerPosition.Value;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Returns the first setting whose ItemType matches, or null when none is configured for
        /// that type.
        /// </summary>
        public ReplaceableItemSetting GetReplaceableItem(ItemDecorationType Type)
        {
            var Item = ReplaceableItems
                .Where(x => x.ItemType == Type)
                .FirstOrDefault();
            return Item;
        }
        /// <summary>
        /// Items are matched by GameObject name. Renaming each new instance to the source name
        /// below is what lets both the "already active" check and the cache lookup find it, because
        /// Unity otherwise appends "(Clone)" to instantiated names.
        /// </summary>
        public GameObject ApplyInternal(ItemDecorationType ItemType, ReplaceableItemSetting ReplacableItem, GameObject SourceObject)
        {
            if (SourceObject == null)
                return null;
            if (ReplacableItem.Active.name == SourceObject.name)
                return null;

            // The current object is hidden before the lookup, so whichever branch follows, only
            // the newly chosen object is left active.
            ReplacableItem.Active.SetActiveOptimized(false);
            // Drops cache entries whose GameObjects have been destroyed, which Unity reports as
            // null.
            ObjectsCache = ObjectsCache
                 .Where(x => x != null)
                .ToList();
            var ExistingObject = ObjectsCache
                .Where(x => x != null && x.name == SourceObject.name)
                .FirstOrDefault();
            if (ExistingObject != null)
            {
                ExistingObject.SetActiveOptimized(true);
                ReplacableItem.Active = ExistingObject;
                OnDecorationApplied(ItemType, ExistingObject);
                return ExistingObject;
            }

            // Instantiating through the DiContainer injects the new decoration's components and
            // parents it under the setting's container.
            var NewObject = DiContainer.InstantiatePrefab(SourceObject, ReplacableItem.Container) as GameObject;
            NewObject.name = SourceObject.name;
            ObjectsCache.Add(NewObject);
            ReplacableItem.Active = NewObject;
            OnDecorationApplied(ItemType, NewObject);

            return NewObject;
        }

        /// <summary>
        /// The first call captures the dogs container's original position, whatever the type.
        /// RestoreDefault for a kennel later moves the container back there.
        /// </summary>
        protected void OnDecorationApplied(ItemDecorationType ItemType, GameObject AppliedItem)
        {
            if (DefaultDogsContainerPosition.HasValue == false)
            {
                DefaultDogsContainerPosition = DogsContainer.position;
            }
            if (ItemType == ItemDecorationType.Kennel)
            {
                // The applied kennel must have a RemoteKennelDecorationItem; its DogsAnchor gives
                // the new world position for the dogs container.
                var Item = AppliedItem.GetComponent<RemoteKennelDecorationItem>();
                DogsContainer.position = Item.DogsAnchor.position;
            }
        }

        [Inject]
        public void Construct
            (DiContainer diContainer
            , ItemDecorationManager itemDecorationManager
            )
        {
            DiContainer = diContainer;
            ItemDecorationManager = itemDecorationManager;
        }

        GameObject IItemDecorationController.gameObject => gameObject;
    }
}
