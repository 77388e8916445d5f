/*
 * A pool reward whose order is drawn at random between minOrder and maxOrder, with weight and
 * must-have status read straight from JSON.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace MelleVel.DailyRewards.Settings
{
  public class DailyRewardSetting : BaseDailyRewardSetting
  {
    [JsonProperty("minOrder")]
    protected float MinOrder
    {
      get;
      set;
    }
    [JsonProperty("maxOrder")]
    protected float MaxOrder
    {
      get;
      set;
    }
    [JsonProperty("poolWeight")]
    public int PoolWeight { get; set; }
    [JsonProperty("mustHave")]
    public bool MustHave { get; set; }

    #region Getters

    public override bool GetMustHave()
    {
      return this.MustHave;
    }

    public override int GetWeight()
    {
      return this.PoolWeight;
    }

    public override int GetOrder()
    {
      // Unity's float Random.Range can return either bound, and the result is then rounded. With
      // minOrder 1 and maxOrder 3 this gives 1, 2 or 3, and each call may return a different
      // order.
      return Mathf.RoundToInt(Random.Range(MinOrder, MaxOrder));
    }

    #endregion
  }

  /// <summary>
  /// Pairs a setting with the reward index it was given.
  /// </summary>
  public class DailyRewardSettingOrganized
  {
    public int RewardIndex { get; set; }
    public BaseDailyRewardSetting Element { get; set; }
  }
}
