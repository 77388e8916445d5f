/*
 * Shows one crate drop as a card: enabling it fills the title, icon and value from DropSetting.
 * IsInPlace tracks whether its animation has settled, and CrateOpenPopup checks it before dealing
 * the next card.
 */
using DG.Tweening;
using MelleVel.Localization;
using MelleVel.Scenes.Game.Popups.CrateOpen;
using MelleVel.Settings.Elements.Crates;
using UnityEngine;

using TMPro;

using Currency = MelleVel.DataTypes.Currency;

public class CrateCard : MonoBehaviour
{
    public CrateDropSetting DropSetting;
    public TextMeshProUGUI TitleLabel;
    public Transform IconRoot;
    public TextMeshProUGUI ValueLabel;
    public CrateCardAnimationController CardAnimator;

    private void OnEnable()
    {
        // The title is resolved from a key built from the drop type, e.g. a Gem drop resolves
        // "[#CrateDrop.Gem]".
        TitleLabel.SetLocalText(LocalizationManager.Instance.Resolve("[#CrateDrop." + DropSetting.CrateDropType + "]"));
        for (var i = 0; i < IconRoot.childCount; i++)
        {
            var childTransform = IconRoot.GetChild(i);
            // Only the icon child whose name exactly matches the drop type stays active.
            childTransform.gameObject.SetActive(childTransform.name == DropSetting.CrateDropType.ToString());
        }

        // Gem and Jar show the rounded-up count, and Coin and Cash use currency formatting; any
        // other type keeps the previous value text.
        switch (DropSetting.CrateDropType)
        {
            case CrateDropTypes.Gem:
            case CrateDropTypes.Jar:
                ValueLabel.SetLocalText(DropSetting.DroppedValueCeil.ToString());
                break;
            case CrateDropTypes.Coin:
            case CrateDropTypes.Cash:
                ValueLabel.SetLocalText(Currency.Create(DropSetting.DroppedValue, 0).ToString(true));
                break;
        }
    }

    public bool IsInPlace
    {
        get
        {
            // A card without an animator always counts as in place.
            return CardAnimator == null || CardAnimator.IsCardInPlace;
        }
        set
        {
            CardAnimator.IsCardInPlace = value;
        }
    }

    public void JumpToAnimationEnd()
    {
        CardAnimator.TriggerAnimationEnd();
    }
}
