/*
 * Feeds the player-wide gem display value, not a per-location one, into the inherited inventory
 * label handling.
 */
using System;
using UniRx;

namespace MelleVel.Common.Elements.UI.Inventory
{
    public class GemsInventoryComponent : InventoryComponent
    {
        protected override IDisposable CreateSubscriber(Action<DataTypes.Currency> Subscriber)
        {
            return PlayerStateManager.State.Gems.Display.Subscribe(Subscriber);
        }
    }
}
