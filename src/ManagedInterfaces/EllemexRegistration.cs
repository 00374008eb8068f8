namespace ManagedInterfaces
{
    /// <summary>
    /// Registration state of the MusicRecorder edition: in trial, trial ended or registered.
    /// </summary>
    public enum EllemexRegistration
    {
        InTrial = 0,
        TrialEnded,
        Registered,
    }
}
