/*
 * Asset container pairing the downloaded offer popup content with an optional custom offer button.
 */
using Mellevel.Assets;
using MelleVel.SpecialOffers.Button;
using UnityEngine;

namespace MelleVel.SpecialOffers.Remote
{
    public class RemoteSpecialOffer : AssetContainer
    {
        public SpecialOfferComponent Content;

        public OfferButton ButtonContent;
    }
}
