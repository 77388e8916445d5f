namespace MelleVel.Server
{
    /// <summary>
    /// Maping for the server side warpedError Types.
    /// Some variable types might need to be still syncronised with NodeJS side
    /// </summary>
    public enum ServerErrorType
    {
        /// <summary>
        /// NotReachable = 0, so an unset error type reads as NotReachable.
        /// </summary>
        NotReachable,
        ServerCrashed,
        ServerHandled
    }
}
