/*
 * Parameterless, void-returning callback; handlers receive no details about the boost.
 */
namespace MelleVel.Common
{
    public delegate void BoostAppliedHandler();
}
