/*
 * Bonus kind for a goal tournament; None is 0, the default.
 */
namespace MelleVel.GoalTournament
{
    public enum GoalTournamentBonusType
    {
        None,
        Profit,
        XP
    }
}
