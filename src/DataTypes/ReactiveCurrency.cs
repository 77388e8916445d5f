/*
 * Holds a currency value together with a temporary amount. Display always shows Value plus
 * Temporary: for example, Value 100 and Temporary 25 give a Display of 125. Any assignment to
 * Value or to Temporary recomputes Display.
 */
using UnityEngine;
using UniRx;
using Newtonsoft.Json;
using MelleVel.Utils.Attributes;

namespace MelleVel.DataTypes
{
  [CustomDataType("Currency")]
  public class ReactiveCurrency : ReactiveProperty<Currency>
  {
    #region Fields

    [JsonIgnore]
    protected ReactiveProperty<Currency> mDisplay;
    [JsonIgnore]
    protected Currency mTemporary;

    #endregion

    #region Properties

    [JsonIgnore]
    public ReactiveProperty<Currency> Display
    {
      get
      {
        // Display is created on its first use, so RefreshDisplayValue works even when it runs
        // before any subscriber has asked for it.
        if (this.mDisplay == null)
        {
          this.mDisplay = new ReactiveProperty<Currency>();
        }

        return this.mDisplay;
      }
    }
    [JsonIgnore]
    public Currency Temporary
    {
      get
      {
        // A temporary amount that was never set is treated as zero, so the sum in
        // RefreshDisplayValue never adds a null.
        if (Currency.IsNull(this.mTemporary))
        {
          this.mTemporary = 0;
        }

        return this.mTemporary;
      }

      set
      {
        this.mTemporary = value;
        this.RefreshDisplayValue();
      }
    }

    #endregion
    
    #region Cunstructor

    public ReactiveCurrency(Currency value) : base(value)
    {
    }

    #endregion

    #region Methods

    protected void OnValueChanged(Currency Value)
    {
      this.RefreshDisplayValue();
    }

    protected override void SetValue(Currency value)
    {
      // The base class stores the value and notifies subscribers first. Display is then updated to
      // match the new Value.
      base.SetValue(value);

      this.RefreshDisplayValue();
    }

    protected void RefreshDisplayValue()
    {
      this.Display.Value = this.Value + this.Temporary;
    }

    #endregion
  }
}
