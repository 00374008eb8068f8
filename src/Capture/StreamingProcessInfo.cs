namespace Capture
{
    /// <summary>
    /// A player process the engine attached to for sound-card recording.
    /// </summary>
    public class StreamingProcessInfo
    {
        public int ProcessId { get; private set; }
        public string ProcessName { get; private set; }

        public StreamingProcessInfo(int processId, string processName)
        {
            ProcessId = processId;
            ProcessName = processName ?? string.Empty;
        }
    }
}
