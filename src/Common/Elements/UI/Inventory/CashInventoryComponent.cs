/*
 * Feeds the location's displayed Cash value into the inherited inventory label and container
 * visibility handling.
 */
using System;
using UniRx;

namespace MelleVel.Common.Elements.UI.Inventory
{
    public class CashInventoryComponent : LocationBasedInventoryComponent
    {
        protected override IDisposable CreateSubscriber(Action<DataTypes.Currency> Subscriber)
        {
            return LocationState.Cash.Display.Subscribe(Subscriber);
        }
    }
}
