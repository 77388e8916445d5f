/*
 * Bundles a plot's configured setting with its saved state as one object.
 */
using MelleVel.Settings.Elements;
using MelleVel.State.Elements;

namespace MelleVel.Scenes.Game.Menu.Elements
{
    public class PlotSettingState
    {
        public PlotSetting PlotSetting;
        public PlotState PlotState;
    }
}
