/*
 * Declares an event skin type that inherits all of GameSkin's behaviour unchanged.
 */
using MelleVel.Scenes.Game.Elements;

namespace MelleVel.DestinationEvent
{
    public class DestinationEventSkin : GameSkin
    {
    }
}
