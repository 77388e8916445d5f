/*
 * Plugs subscription skins into the generic remote-asset skin loader, ranked by the manager's
 * Subscription priority.
 */
using MelleVel.RemoteAssets.Base;
using MelleVel.ItemDecoration;
using MelleVel.Assets;
using MelleVel.ItemDecoration.Settings;

namespace MelleVel.Subscription
{
    public class SubscriptionSkinLoader : SkinLoader<RemoteSubscription>
    {
        public override int Priority => MelleVel.RemoteAssets.RemoteAssetsManager.Priorities.Subscription;
    }
}
