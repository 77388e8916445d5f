/*
 * How a boost was activated: Free, Gems or Ads.
 */
namespace MelleVel.Scenes.Game.Popups.Base
{
    public enum ActivatedViaBoost
    {
        Free,
        Gems,
        Ads
    }
}
