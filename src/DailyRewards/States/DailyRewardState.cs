/*
 * Stores one player's daily reward cycle as JSON: its start and end, the last claimed index and
 * when it was claimed, and the reward indexes chosen for the cycle.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace MelleVel.DailyRewards.States
{
  public class DailyRewardState
  {
    [JsonProperty("startAt")]
    public DateTime StartAt;
    [JsonProperty("endAt")]
    public DateTime EndAt { get; set; }
    [JsonProperty("lastRewardIndex")]
    public int? LastRewardReceivedIndex;
    [JsonProperty("lastRewardReceivedAt")]
    public DateTime? LastRewardReceivedAt;
    [JsonProperty("rewardsIndexes")]
    public List<int> RewardsIndexes;
    /// <summary>
    /// This field is not persisted, so it is null after loading until it is assigned at runtime.
    /// </summary>
    [JsonIgnore]
    public int? ClaimableRewardIndex;
    [JsonProperty("isFixedRewards")]
    public bool IsFixedRewards { get; set; }

    #region ...

    /// <summary>
    /// Nullable fields print as "null". Start and end appear as long date strings without their
    /// time of day. RewardsIndexes and IsFixedRewards are left out.
    /// </summary>
    public override string ToString()
    {
      return string.Format("[DailyRewardState StartAt: {0}, EndAt: {1}, LastRewardReceivedIndex: {2}, LastRewardReceivedAt: {3}, ClaimableRewardIndex: {4}]",
        this.StartAt.ToLongDateString(),
        this.EndAt.ToLongDateString(),
        this.LastRewardReceivedIndex.HasValue ? this.LastRewardReceivedIndex.Value.ToString() : "null",
        this.LastRewardReceivedAt.HasValue ? this.LastRewardReceivedAt.Value.ToString() : "null",
        this.ClaimableRewardIndex.HasValue ? this.ClaimableRewardIndex.Value.ToString() : "null");
    }

    #endregion
  }
}
