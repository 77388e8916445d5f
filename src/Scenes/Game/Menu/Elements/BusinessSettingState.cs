/*
 * Bundles a business's configured setting with its saved state so both can be handled as one
 * object.
 */
using MelleVel.Settings.Elements;
using MelleVel.State.Elements;

namespace MelleVel.Scenes.Game.Menu.Elements
{
    public class BusinessSettingState
    {
        public BusinessSetting BusinessSetting;
        public BusinessState BusinessState;
    }
}
