/*
 * Lets an inventory panel show another location's inventory for a while and then switch back to
 * the location it had before. LocationState falls back to the player's current location until a
 * location is set explicitly. SetLocationState resubscribes only when the location actually
 * changes, and resubscribing updates the main-farm and location icons before the base subscription
 * runs. Show(location) returns a disposable; disposing it restores the earlier location and then
 * releases the subscription that Show() returned.
 */
using System;
using MelleVel.Extensions;
using MelleVel.Scenes.Game.Elements.UI;
using MelleVel.State;
using UnityEngine;

namespace MelleVel.Common.Elements.UI.Inventory
{
public abstract class LocationBasedInventoryComponent : InventoryComponent
{
    public GameObject ContainerIconMainFarm;
    public GameObject ContainerIconLocation;
    
    protected GrowLocationState mLocationState;
    protected GrowLocationState LocationState
    {
        get
        {
            // The field is filled lazily, only while it is null, and after that it changes only
            // through SetLocationState.
            if (mLocationState == null)
                mLocationState = PlayerStateManager.CurrentLocationState;

            return mLocationState;
        }       
    } 
    
    public IDisposable Show(GrowLocationState LocationState)
    {
        // When the location is already the one shown, nothing needs restoring, so the caller gets
        // Show's own disposable directly.
        if (this.LocationState == LocationState)
        {
            return Show();
        }
        else
        {
            // The previous location is captured before switching so the lock can restore it later.
            var CurrentLocationState = this.LocationState;

            SetLocationState(LocationState);            
            var CurrentSubscriber = Show();

            return new LocationBasedInventoryComponentLock(this, CurrentLocationState, CurrentSubscriber);
        }
    }

    public virtual void SetLocationState(GrowLocationState InputLocationState)
    {
        if (LocationState != InputLocationState)
        {
            mLocationState = InputLocationState;
            // Resubscribing is what moves the panel's data and icons to the new location.
            SubscribeInventory();
        }
    }

    protected override void SubscribeInventory()
    {
        // The icons are refreshed before the base subscription, so they match the location the
        // data comes from.
        RefreshIcons();
        base.SubscribeInventory();       
    }

    protected void RefreshIcons()
    {
        // The two icons are exclusive: a default location shows only the main-farm icon, and any
        // other location shows only the location icon.
        ContainerIconMainFarm.SetActiveOptimized(LocationState.IsDefault);
        ContainerIconLocation.SetActiveOptimized(!LocationState.IsDefault);
    }

    protected class LocationBasedInventoryComponentLock : IDisposable
    {
        protected LocationBasedInventoryComponent Container;
        protected GrowLocationState LocationState;
        protected IDisposable SubDisposable;

        public LocationBasedInventoryComponentLock(LocationBasedInventoryComponent Container, GrowLocationState LocationState, IDisposable SubDisposable)
        {
            this.Container = Container;
            this.LocationState = LocationState;
            this.SubDisposable = SubDisposable;
        }

        /// <summary>
        /// The location is restored before the inner subscription is released, so the panel
        /// resubscribes to the old location first.
        /// </summary>
        public void Dispose()
        {
            if (LocationState != null)
                Container.SetLocationState(LocationState);

            if (SubDisposable != null)
                SubDisposable.Dispose();
        }
    }
}
}
