/*
 * Enumerates three cache formats: Binary, which is the default value 0, then JSON and Text.
 */
namespace MelleVel.Utils
{
   public enum CacheFormat
   {
      Binary,
      JSON,
      Text
   }
}
