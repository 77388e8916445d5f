/*
 * Declares a popup with no members of its own, so all its behaviour comes from BasePopup;
 * PlotMultiplierPopup opens it from its info button.
 */
using MelleVel.Assets;
using MelleVel.Base;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.PlotMultiplier.PlotMultiplierElements;
using MelleVel.Persisting;
using MelleVel.Scenes;
using MelleVel.Scenes.Game;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.State;
using MelleVel.State.Elements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelleVel.PlotMultiplier
{
    public class PlotMultiplierDescriptionPopup : BasePopup
    {
    }
}
