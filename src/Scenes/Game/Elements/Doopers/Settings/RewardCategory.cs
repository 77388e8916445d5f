/*
 * Reward tier: Default 0 and Premium 1.
 */
namespace MelleVel.Scenes.Game.Elements.Doopers.Settings
{
    public enum RewardCategory
    {
        Default,
        Premium,
    }
}
