/*
 * Occasion for idle income: Bootup 0 or Resume 1.
 */
namespace MelleVel.Scenes.Game.Popups.IdleIncome
{
    public enum IdleIncomeReason
    {
        Bootup,
        Resume,
    }
}
