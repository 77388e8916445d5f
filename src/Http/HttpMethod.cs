namespace MelleVel.Http
{
    /// <summary>
    ///     HTTP methods supported by the system.
    /// </summary>
    public enum HttpMethod
    {
        /// <summary>
        ///     GET type of connection is established.
        /// </summary>
        GET,
        /// <summary>
        ///     POST type of connection is established.
        /// </summary>
        POST,
    }
}
