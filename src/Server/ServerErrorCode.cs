namespace MelleVel.Server
{
    /// <summary>
    /// Error codes the client sets itself on a ServerError; 0 is left for errors with no code.
    /// </summary>
    public static class ServerErrorCode
    {
        /// <summary>
        /// The request could not be made or its response could not be used.
        /// </summary>
        public const int ResponseError = 1;
    }
}
