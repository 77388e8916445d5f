/*
 * Jar store actions: opening jars or gold jars, getting jars for coins or gems, and gold jars for
 * gems.
 */
namespace MelleVel.Settings.Elements
{
    public enum JarStoreItemType
    {
        OpenJar,
        GetJarsByCoins,
        GetJarsByGems,
        OpenGoldJar,
        GetGoldJarsByGems,
    }
}
