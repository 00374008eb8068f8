namespace ManagedInterfaces
{
    /// <summary>
    /// Kind of critical operation (shutdown, standby ...) that the mediator asks disturbers
    /// (recordings, captures) about; none means no critical operation.
    /// </summary>
    public enum CriticalOperationType
    {
        none = 0,
        Shutdown,
        Standby,
        Restart,
        Logoff,
    }
}
