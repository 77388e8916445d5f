/*
 * One caption and value row in a state panel's stats list; both strings pass through SetLocalText.
 */
using MelleVel.Localization;
using TMPro;
using UnityEngine;

namespace MelleVel.Scenes.Game.Popups.CloudConflict
{
    public class StatStateComponent : MonoBehaviour
    {
        public TextMeshProUGUI TextCaption;
        public TextMeshProUGUI TextValue;

        public void Setup(string Key, string Value)
        {
            TextCaption.SetLocalText(Key);
            TextValue.SetLocalText(Value);
        }
    }
}
