/*
 * Payment routes for a boulder purchase. None is 0, the default value of any unset field of this
 * type.
 */
using System.Xml.Serialization;
using JetBrains.Annotations;
using UniRx;
using Zenject;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Boulder.Popups
{
    public enum BoulderPurchaseMethod
    {
        None,
        IAP,
        Cash,
        Gems,
        Coins,
    }
}
