/*
 * Pairs a string key with a callback taking a Unity object and an untyped value, plus an untyped
 * data field.
 */
namespace MelleVel.RemoteAssets
{
    public class RemoteAssetsCachedLoad
    {
        public string Key;

        public System.Action<UnityEngine.Object, object> CallBack;

        public object Data;
    }
}
