/*
 * One bonus entry of a tournament event: a bonus type paired with its numeric value.
 */
using MelleVel.GoalTournament;
using Newtonsoft.Json;

namespace MelleVel.Settings.Elements.GoalTournament
{
    public class GoalTournamentEventBonus
    {
        [JsonProperty("bonusType")]
        public GoalTournamentBonusType BonusType { get; set; }

        [JsonProperty("bonusValue")]
        public double BonusValue { get; set; }
    }
}
