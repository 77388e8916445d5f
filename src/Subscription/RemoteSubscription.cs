using UnityEngine;
using Mellevel.Assets;

namespace MelleVel.Subscription
{
    /// <summary>
    /// Remote content for one subscription skin. The menu instantiates ButtonController and the
    /// popup instantiates Content.
    /// </summary>
    public class RemoteSubscription : AssetContainer
    {
        /// <summary>
        /// Button element to initilize when the time comes.
        /// </summary>
        public SubscriptionButtonController ButtonController;

        /// <summary>
        /// Popup element to initilize when the time comes.
        /// </summary>
        public SubscriptionComponent Content;

        /// <summary>
        /// Subscription icon will be load in the offers.
        /// </summary>
        public Sprite Icon;
    }
}
