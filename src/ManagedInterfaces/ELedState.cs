namespace ManagedInterfaces
{
    /// <summary>
    /// Activity LED of a tab button: None (no actions), YellowState (actions waiting), GreenState
    /// (an action running).
    /// </summary>
    public enum ELedState
    {
        None = 0,
        YellowState,
        GreenState,
    }
}
