using System;

namespace MelleVel.Exceptions
{
    /// <summary>
    /// Thrown when the player state is read before one has been loaded.
    /// </summary>
    public class PlayerStateNotAvailableException : Exception
    {
        public PlayerStateNotAvailableException() : base("The player state is not loaded yet.")
        {
        }
    }
}
