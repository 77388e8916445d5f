using UnityEngine;

namespace MelleVel.SpecialOffers.Remote
{
    /// <summary>
    /// GameObject and Component to be used as flags in the Special Offer asset bundle prefab
    /// so to shown/hide path of the content
    /// </summary>
    public class SpecialOfferIconSelector : MonoBehaviour
    {
        /// <summary>
        /// Shown only when this matches the offer's BoostIconType.
        /// </summary>
        public BoostIconTypes IconType;
    }
}
