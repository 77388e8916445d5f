using MelleVel.Scenes.Prestige;

namespace MelleVel.Scenes.Game.Controllers.Harvest
{
    /// <summary>
    /// What an instant harvest pays, and whether the plots' glitter stays hidden while it plays.
    /// </summary>
    public class InstantHarvestParameters
    {
        public HarvestInformation HarvestParams;
        public bool HidePlotsGlitter;
    }
}
