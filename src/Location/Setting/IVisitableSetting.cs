/*
 * Minimal contract for settings that expose a string ID.
 */
namespace MelleVel.Location.Setting
{
    public interface IVisitableSetting
    {
        string ID { get; }
    }
}
