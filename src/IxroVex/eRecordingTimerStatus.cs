namespace IxroVex
{
    /// <summary>
    /// State of a recording timer job: waiting for its time (scheduled), ripper started but not
    /// yet connected (starting), recording (running), then finished or failed.
    /// </summary>
    public enum eRecordingTimerStatus
    {
        scheduled = 0,
        starting,
        running,
        finished,
        failed
    }
}
