/*
 * Lists six boost kinds as an enum, numbered 0 through 5 in order.
 */
namespace MelleVel.State.Elements
{
   public enum BoostTypes
   {
      Music,
      Lights,
      Friends,
      AppOnboard,
      ItemDecoration,
      Turntable
   }
}
