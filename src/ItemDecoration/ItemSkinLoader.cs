/*
 * Loads remote decoration item skins at the remote assets manager's item priority.
 */
using MelleVel.ItemDecoration.Elements;
using MelleVel.RemoteAssets;
using UniRx;
using MelleVel.RemoteAssets.Base;

namespace MelleVel.ItemDecoration
{
    public class ItemSkinLoader : SkinLoader<RemoteDecorationItem>
    {
        public override int Priority { get { return RemoteAssetsManager.Priorities.Items; } }
    }

}
