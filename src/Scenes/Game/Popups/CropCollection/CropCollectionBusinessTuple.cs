/*
 * Pairs a business's settings with its state, so the crop list can build one item from both.
 */
namespace MelleVel.Scenes.Game.Popups.CropCollection
{
    using MelleVel.Settings.Elements;
    using MelleVel.State.Elements;

    public class CropCollectionBusinessTuple
    {
        public BusinessSetting BusinessSetting;
        public BusinessState BusinessState;
    }
}
