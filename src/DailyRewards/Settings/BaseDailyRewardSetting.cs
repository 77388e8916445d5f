/*
 * Describes one daily reward entry read from JSON: the reward type, its quantity, an optional
 * minimum and a flag for Facebook doubling. Subclasses decide the entry's order, weight and
 * must-have status.
 */
using Newtonsoft.Json;
using MelleVel.DataTypes;

namespace MelleVel.DailyRewards.Settings
{
  public abstract class BaseDailyRewardSetting
  {
    [JsonProperty("reward")]
    public DailyRewardType Reward { get; set; }
    [JsonProperty("quantity")]
    public float Quantity { get; set; }
    [JsonProperty("minQuantity")]
    protected Currency mMinQuantity { get; set; }
    [JsonIgnore]
    public Currency MinQuantity
    {
      get
      {
        // A missing "minQuantity" reads as zero instead of null, so callers can compare it without
        // a null check.
        if (this.mMinQuantity == null)
        {
          return 0;
        }
        return this.mMinQuantity;
      }
    }
    [JsonProperty("facebookDouble")]
    public bool FacebookDouble { get; set; }
    [JsonIgnore]
    public object ActualQuantity { get; set; }


    #region Getters

    public abstract int GetOrder();
    public abstract bool GetMustHave();
    public abstract int GetWeight();

    #endregion
  }
}
