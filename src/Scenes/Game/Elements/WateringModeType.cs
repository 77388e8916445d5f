/*
 * Watering mode: a set number of Times, or Max.
 */
namespace MelleVel.Scenes.Game.Elements
{
    public enum WateringModeType
    {
        Times,
        Max
    }
}
