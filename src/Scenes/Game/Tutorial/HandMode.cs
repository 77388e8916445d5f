/*
 * Tutorial hand pose: Flat 0 or Straight 1.
 */
namespace MelleVel.Scenes.Game.Tutorial
{
    public enum HandMode
    {
        Flat,
        Straight
    }
}
