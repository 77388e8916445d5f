/*
 * Holds an upgrade result made of a Currency amount, a level count and two flags.
 */
using MelleVel.DataTypes;

namespace MelleVel.State.Elements
{
   public struct PlotBusinessUpgradableResponse
   {
      public Currency Amount;
      public int Levels;
      public bool MaxLevelReached;
      public bool MaxLevelsProcessor;
   }
}
