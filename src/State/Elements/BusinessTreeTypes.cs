/*
 * Orders business tree tiers from Locked at 0 up to Legendary at 5.
 */
namespace MelleVel.State.Elements
{
   public enum BusinessTreeTypes
   {
      Locked, 
      Common, 
      Uncommon, 
      Rare,
      Elite, 
      Legendary  
   }
}
