/*
 * Drives the crate Animator through its appear and open triggers and records, for each enable,
 * whether each stage has finished. CrateOpenPopup reads these flags to decide what a tap does, and
 * the opened callback passes control back to the popup.
 */
using UnityEngine;

public class CrateAnimationController : MonoBehaviour
{
    public class Triggers
    {
        public static readonly int Open = Animator.StringToHash("Open");
        public static readonly int Appear = Animator.StringToHash("Appear");
        public static readonly int Disappear = Animator.StringToHash("Disappear");
    }

    public MelleVel.Scenes.Game.Popups.CrateOpen.CrateOpenPopup CrateOpenPopup
    {
        get
        {
            return GetComponentInParent<MelleVel.Scenes.Game.Popups.CrateOpen.CrateOpenPopup>();
        }
    }

    public bool HasCrateBeenOpened { get; protected set; }

    public bool HasCrateAppeared { get; protected set; }

    public Animator CrateAnimator
    {
        get
        {
            return GetComponent<Animator>();
        }
    }

    private bool hasTriggeredCrateOpen = false;
    private bool hasTriggeredCrateAppear = false;

    /// <summary>
    /// Clears all four flags, so each enable of the crate allows one appear and one open again.
    /// </summary>
    private void OnEnable()
    {
        hasTriggeredCrateOpen = false;
        hasTriggeredCrateAppear = false;

        HasCrateBeenOpened = false;
        HasCrateAppeared = false;
    }

    /// <summary>
    /// Sets the Open trigger at most once per enable, however often it is called.
    /// </summary>
    public void TriggerCrateOpen()
    {
        if (hasTriggeredCrateOpen)
        {
            return;
        }

        hasTriggeredCrateOpen = true;

        CrateAnimator.SetTrigger(Triggers.Open);
    }

    public void FinishCrateAppear()
    {
        if (HasCrateAppeared
            || hasTriggeredCrateAppear)
        {
            return;
        }

        hasTriggeredCrateAppear = true;

        CrateAnimator.SetTrigger(Triggers.Appear);
    }

    /// <summary>
    /// HasCrateBeenOpened is set before forwarding, so OnPlayerTap skips its open branch and deals
    /// the first card at once.
    /// </summary>
    private void OnCrateOpened()
    {
        HasCrateBeenOpened = true;

        CrateOpenPopup.OnPlayerTap();
    }

    private void OnCrateAppeared()
    {
        HasCrateAppeared = true;
    }
}
