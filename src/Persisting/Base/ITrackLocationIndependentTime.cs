/*
 * Receives a number of seconds to add to location-independent time.
 */
namespace MelleVel.Persisting.Base
{
    public interface ITrackLocationIndependentTime
    {
        void AddLocationIndependentSeconds(double Seconds);
    }
}
