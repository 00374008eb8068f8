namespace PostProcessing
{
    /// <summary>
    /// What a job reports when the queue polls it: the text and tooltip shown in the queue list and
    /// the progress in percent. A job leaves fields it has nothing new for as they are.
    /// </summary>
    public class PPQJobProgressInfo
    {
        public string statusText = string.Empty;
        public string tooltipText = string.Empty;
        public int progress;
    }
}
