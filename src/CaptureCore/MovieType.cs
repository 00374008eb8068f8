namespace CaptureCore
{
    /// <summary>
    /// Kind of a recorded video: a movie or an episode of a series.
    /// </summary>
    public enum MovieType
    {
        None = 0,
        Movie,
        TvShow,
    }
}
