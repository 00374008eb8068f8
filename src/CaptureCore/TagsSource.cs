namespace CaptureCore
{
    /// <summary>
    /// Where the tags of a captured item come from.
    /// </summary>
    public enum TagsSource
    {
        RADIO = 0,
        SESSION,
        USER,
        RECOGNITION,
    }
}
