namespace Capture
{
    /// <summary>
    /// A running application that can disturb audio or video recording, with how much it does.
    /// </summary>
    public interface IIncompatibleApplication
    {
        string Name { get; }
        string ProcessName { get; }
        CriticalityLevel AudioRecordingCriticality { get; }
        CriticalityLevel VideoRecordingCriticality { get; }
    }
}
