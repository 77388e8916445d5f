/*
 * Declares the video error popup as a BasePopup with no members of its own, so all of its behavior
 * comes from the base class.
 */
using UnityEngine;
using MelleVel.Base;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using MelleVel.State;
using MelleVel.DataTypes;
using MelleVel.Localization;
using MelleVel.Monetization;
using UniRx;
using MelleVel.Extensions;

namespace MelleVel.Scenes.Game.Popups.VideoError
{
    public class VideoErrorPopup : BasePopup
    {

    }
}
