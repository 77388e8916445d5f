/*
 * Couch-type decoration item; it adds nothing beyond the shared base.
 */
namespace MelleVel.ItemDecoration.Elements
{
    public class RemoteCouchDecorationItem : RemoteDecorationItem
    {
        public override ItemDecorationType Type => ItemDecorationType.Couch;

    }
}
