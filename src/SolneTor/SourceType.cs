namespace SolneTor
{
    /// <summary>
    /// Where an item handed to the post-processing queue comes from.
    /// </summary>
    public enum SourceType
    {
        Unknown,
        Radio,
        Web,
        Podcast,
        TV,
        Converter,
    }
}
