namespace SolneTor
{
    /// <summary>
    /// Tags of a captured file, handed to the media organizer when the file is saved.
    /// </summary>
    public class TagsInformation
    {
        public string Artist { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Album { get; set; } = string.Empty;
        public string Genre { get; set; } = string.Empty;
        public int TrackNumber { get; set; }
        public int Year { get; set; }
        public string PictureFilePath { get; set; } = string.Empty;
    }
}
