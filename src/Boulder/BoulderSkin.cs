/*
 * Empty subclass that gives boulders their own GameSkin type.
 */
using MelleVel.Scenes.Game.Elements;
namespace MelleVel.Boulder
{
    public class BoulderSkin : GameSkin
    {

    }
}
