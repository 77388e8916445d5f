/*
 * Two quality levels; Default is 0 and therefore the zero value.
 */
namespace MelleVel.Common
{
    public enum QualitySetting
    {
        Default,
        Saving
    }
}
