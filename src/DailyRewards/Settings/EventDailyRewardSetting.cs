/*
 * An event reward is always required, and its order and weight both equal the "day" value it was
 * read with.
 */
using Newtonsoft.Json;

namespace MelleVel.DailyRewards.Settings
{
  public class EventDailyRewardSetting : BaseDailyRewardSetting
  {
    [JsonProperty("day")]
    public int Span { get; set; }

    #region Getters

    public override bool GetMustHave()
    {
      return true;
    }

    public override int GetOrder()
    {
      return this.Span;
    }

    public override int GetWeight()
    {
      return Span;
    }

    #endregion
  }
}
