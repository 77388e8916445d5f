/*
 * Extends DateTime with whole seconds since the 1970 UTC epoch, rounded to the nearest second, so
 * 1.6 seconds past becomes 2.
 */
using System;
using MelleVel.Settings;
using UnityEngine;
namespace MelleVel.GameTime
{
    public static class TimeManagerExtensions
    {
        public static long Unix(this DateTime Time) {
            var unixDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var adjustedTicks = Convert.ToInt64(Math.Round(Time.Subtract(unixDateTime).TotalSeconds, 0));
            return adjustedTicks;
        }
    }
}
