namespace IxroVex
{
    /// <summary>
    /// The requests a broadcast tab sends to the server.
    /// </summary>
    public enum ServerRequestType
    {
        refresh,
        home,
        search,
        navigate,
    }
}
