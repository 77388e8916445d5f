/*
 * Each tutorial step carries an explicit index from 0 to 12, with Completed the highest. Targets
 * in names, such as 16 coins or five waterings, are only labels and are not enforced here.
 */
namespace MelleVel.Scenes.Game.Tutorial
{
    public enum TutorialSteps
    {
        Show_WelcomePopup = 0,
        Unlock_FirstPlot = 1,
        Collect_16Coins = 2,
        Water_FirstPlot_5Times = 3,
        Unlock_SecondPlot = 4,
        Collect_1200_Coins = 5,
        Automate_FirstPlot = 6,
        Turn_On_Lights = 7,
        Collect_100K_Coins = 8,
        Turn_On_Music = 9,
        Collect_21M_Coins = 10,
        Show_Harvest_Toast = 11,
        Completed = 12,
    }
}
