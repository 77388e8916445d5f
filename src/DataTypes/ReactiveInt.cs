/*
 * A reactive int that is registered as the "Int32" custom data type.
 */
using UniRx;
using Newtonsoft.Json;
using MelleVel.Utils.Attributes;

namespace MelleVel.DataTypes
{
  [CustomDataType("Int32")]
  public class ReactiveInt : ReactiveProperty<int>
  {
    #region Constructor
    
    public ReactiveInt(int value)
      : base(value)
    {
    }

    #endregion
  }
}
