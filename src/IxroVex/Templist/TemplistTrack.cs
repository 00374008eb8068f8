namespace IxroVex.Templist
{
    /// <summary>
    /// One track of a templist (temporary playlist) as the user or a playlist import named it.
    /// TrackUID is the catalogue uid; it is looked up by artist and title when missing.
    /// </summary>
    public class TemplistTrack
    {
        public TemplistTrack(string artist, string title, string trackUid = null)
        {
            Artist = artist;
            Title = title;
            TrackUID = trackUid;
        }

        public string Artist { get; set; }
        public string Title { get; set; }
        public string TrackUID { get; set; }

        public override string ToString()
        {
            return Artist + " - " + Title;
        }
    }
}
