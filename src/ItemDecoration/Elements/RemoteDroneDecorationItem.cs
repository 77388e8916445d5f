/*
 * Drone-type decoration item; it adds nothing beyond the shared base.
 */
namespace MelleVel.ItemDecoration.Elements
{
    public class RemoteDroneDecorationItem : RemoteDecorationItem
    {
        public override ItemDecorationType Type => ItemDecorationType.Drone;

    }
}
