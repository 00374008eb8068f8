namespace TVPrograms
{
    /// <summary>
    /// Lowercase names are kept as they are, since renaming a member changes its text form.
    /// </summary>
    public enum TvMediaKind
    {
        all,    // all programs
        movie,  // movies
        series, // episodes & series
    }
}
