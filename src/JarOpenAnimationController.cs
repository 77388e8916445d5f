/*
 * Forwards a piece-hit call to the nearest StrainUpgradePopup in the parent hierarchy, looked up
 * anew on each call.
 */
using MelleVel.Scenes.Game.Popups.StrainUpgrade;
using UnityEngine;

public class JarOpenAnimationController : MonoBehaviour
{
    private StrainUpgradePopup StrainUpgradePopup => this.GetComponentInParent<StrainUpgradePopup>();
    public void TriggerPieceHit()
    {
        this.StrainUpgradePopup.OnPieceLandedInPosition();
    }
}
