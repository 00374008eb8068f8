namespace Capture
{
    /// <summary>
    /// Answer to the question for the tags of a sound-card session.
    /// </summary>
    public enum PresetTagsResponse
    {
        /// <summary>Tags were entered and apply to the session.</summary>
        SetTags = 0,
        /// <summary>Record without preset tags.</summary>
        NoTags,
        /// <summary>Do not start the session.</summary>
        Cancel,
    }
}
