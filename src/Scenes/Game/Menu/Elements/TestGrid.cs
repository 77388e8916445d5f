/*
 * Component marked ExecuteInEditMode, so Unity calls its Update hook while editing as well as
 * during play; that hook has an empty body.
 */
using MelleVel.Facebook;
using MelleVel.Notification;
using MelleVel.State;
using UnityEngine;
using TMPro;
using MelleVel.Settings;
using UnityEngine.UI;
using MelleVel.Localization;

namespace MelleVel.Scenes.Game.Menu.Elements
{
    [ExecuteInEditMode]
    public class TestGrid : MonoBehaviour
    {
        public void Update() {
        }
    }
}
