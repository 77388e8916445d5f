using UnityEngine;

/// <summary>
/// Tracks whether a reward card's entry animation has finished, so the popup can decide whether a
/// tap skips the animation or advances.
/// </summary>
public class CrateCardAnimationController : MonoBehaviour
{
    public MelleVel.Scenes.Game.Popups.CrateOpen.CrateOpenPopup CrateOpenPopup
    {
        get
        {
            return GetComponentInParent<MelleVel.Scenes.Game.Popups.CrateOpen.CrateOpenPopup>();
        }
    }

    public Animator CrateAnimator
    {
        get
        {
            return GetComponent<Animator>();
        }
    }

    public bool IsCardInPlace { get; set; }

    protected bool hasTriggeredEndAnimation = false;

    private void OnEnable()
    {
        hasTriggeredEndAnimation = false;
    }

    /// <summary>
    /// Works once each time the card is enabled. The flag is reset on enable, so later calls do nothing
    /// until the card is re-enabled.
    /// </summary>
    public void TriggerAnimationEnd()
    {
        if(hasTriggeredEndAnimation)
        {
            return;
        }

        hasTriggeredEndAnimation = true;

        CrateAnimator.SetTrigger(Triggers.EndAnimation);

        // The card is marked in place at once rather than waiting for the end animation to play.
        OnCardInPlace();
    }

    private void OnCardInPlace()
    {
        IsCardInPlace = true;
    }

    private class Triggers
    {
        public static readonly int EndAnimation = Animator.StringToHash("EndAnimation");
    }
}
