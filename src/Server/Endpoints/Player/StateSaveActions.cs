/*
 * State direction for the player endpoint: Save 0 or Load 1.
 */
namespace MelleVel.Server.Endpoints.Player
{
    public enum StateSaveActions
    {
        Save,
        Load,
    }
}
