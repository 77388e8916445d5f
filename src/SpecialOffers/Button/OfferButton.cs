/*
 * Shows the countdown text published by the nearest SpecialOfferButtonController above it and
 * forwards clicks to that controller. The parent is looked up on every access, so the button does
 * nothing when it is placed outside such a controller.
 */
using MelleVel.Localization;
using TMPro;
using UniRx;
using UnityEngine;

namespace MelleVel.SpecialOffers.Button
{
    /// <summary>
    /// The Local or remote content for special offers
    /// </summary>
    public class OfferButton : MonoBehaviour
    {
        public TextMeshProUGUI[] TextTimeLeft;

        protected SpecialOfferButtonController Controller
        {
            get { return GetComponentInParent<SpecialOfferButtonController>(); }
        }
        
        public void OnEnable()
        {
            if (Controller == null) return;
            // The subscription ends on disable and is made again on the next enable.
            Controller.OfferTimeLeft
                .TakeUntilDisable(gameObject)
                .Subscribe(OnTextChanged)
                .AddTo(this);
        }

        protected void OnTextChanged(string Content)
        {
            TextTimeLeft.SetLocalText(Content);
        }
        
        public void OnClicked()
        {
            if (Controller == null) return;
            
            Controller.OfferButtonClicked();
        }
    }
}
