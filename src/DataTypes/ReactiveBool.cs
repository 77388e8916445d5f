/*
 * A reactive bool that is registered as the "Boolean" custom data type.
 */
using UniRx;
using MelleVel.Utils.Attributes;

namespace MelleVel.DataTypes
{
  [CustomDataType("Boolean")]
  public class ReactiveBool : ReactiveProperty<bool>
  {
    #region Constructor

    public ReactiveBool(bool value)
      : base(value)
    {
    }

    #endregion
  }
}
