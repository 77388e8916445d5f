/*
 * Feeds the location's displayed Money value, not Cash, into the inherited inventory label and
 * visibility handling.
 */
using System;
using UniRx;

namespace MelleVel.Common.Elements.UI.Inventory
{
    public class CoinsInventoryComponent : LocationBasedInventoryComponent
    {
        protected override IDisposable CreateSubscriber(Action<DataTypes.Currency> Subscriber)
        {
            return LocationState.Money.Display.Subscribe(Subscriber);
        }
    }
}
