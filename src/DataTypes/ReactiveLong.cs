/*
 * A reactive long that is registered as the "Int64" custom data type.
 */
using System;
using UnityEngine;

using UniRx;

using Newtonsoft.Json;

using MelleVel.Utils.Attributes;

namespace MelleVel.DataTypes
{
  [CustomDataType("Int64")]
  public class ReactiveLong : ReactiveProperty<long>
  {
    #region Constructor
    
    public ReactiveLong(long value)
      : base(value)
    {
    }

    #endregion
  }
}
