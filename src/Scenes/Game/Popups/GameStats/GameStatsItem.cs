/*
 * Represents one row of the game stats popup: SetText passes a label and a value through
 * SetLocalText into its two text fields.
 */
using MelleVel.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Scenes.Game.Popups.GameStats
{

    public class GameStatsItem : MonoBehaviour
    {
        public TextMeshProUGUI StatesName;
        public TextMeshProUGUI StatesValue;

        public void SetText(string statesName, string statesValue)
        {
            StatesName.SetLocalText(statesName);
            StatesValue.SetLocalText(statesValue);
        }

    }

}
