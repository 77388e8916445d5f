/*
 * Empty component; its presence alone marks a GameObject.
 */
using UnityEngine;

namespace MelleVel.Scenes.Game.Popups.News.Layout
{
    public class FlagIgnorePreferredHeight : MonoBehaviour {

    }
}
