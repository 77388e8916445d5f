/*
 * Holds a cached animator state hash for the jar-opening animation, so callers such as the strain
 * upgrade popup can play that state without hashing its name on each call.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MelleVel;
using MelleVel.Base;
using MelleVel.Monetization;
using MelleVel.Settings.Elements;
using MelleVel.State.Elements;
using MelleVel.State;
using System;
using Random = UnityEngine.Random;
using MelleVel.Scenes.Game.Popups.BusinessSelection;
using MelleVel.IAP;
using DataTypes = MelleVel.DataTypes;
using MelleVel.Scenes.Game.Popups.StrainUpgrade;

namespace MelleVel.Scenes.Game.Popups.StrainUpgrade
{
    public class Animations{
        public static int JarOpen = Animator.StringToHash("JarOpen");
    }
}
