/*
 * A reactive float that is registered as the "Float" custom data type.
 */
using UniRx;
using MelleVel.Utils.Attributes;

namespace MelleVel.DataTypes
{
  [CustomDataType("Float")]
  public class ReactiveFloat : ReactiveProperty<float>
  {
    #region Constructor
    
    public ReactiveFloat(float value)
      : base(value)
    {
    }

    #endregion
  }
}
