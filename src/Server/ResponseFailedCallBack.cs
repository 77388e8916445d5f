namespace MelleVel.Server
{
    /// <summary>
    ///     Whenever a failure occurs, this callback is executed.
    ///     <para> Either through initialization, send or received response callbacks.</para>
    /// </summary>
    public delegate void ResponseFailedCallBack(ServerError Error);
}
