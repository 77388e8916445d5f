using System;

namespace MelleVel.DailyRewards
{
    /// <summary>
    /// Whether a daily reward span can be claimed, and how long until it can.
    /// </summary>
    public class CanClaimResponse
    {
        public bool Claimable { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
