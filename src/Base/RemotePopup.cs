/*
 * Declares a BasePopup subclass that adds no members of its own.
 */
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.Scenes;
using MelleVel.Scenes.Game.Elements;
using MelleVel.Settings;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.Base
{
    public class RemotePopup : BasePopup
    {
        public RemotePopup() {}
    }
}
