/*
 * Adds a typed deserialized object alongside the raw response text.
 */
namespace MelleVel.Server
{
    public class ServerWebObjectResponse<TObject> : ServerWebResponse
    {
        public TObject ContentObject { get; set; }
    }
}
