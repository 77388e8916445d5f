/*
 * Enumerates four timestep reasons: ticks, reopen, boost and sync.
 */
namespace MelleVel.State.Helpers
{
   public enum TimestepReason
   {
      Ticks,
      Reopen,
      Boost,
      Sync
   }
}
