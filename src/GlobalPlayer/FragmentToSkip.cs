using System.Xml.Serialization;

namespace GlobalPlayer
{
    /// <summary>
    /// A part of a video (an ad, an intro) that the player skips; stored as XML with the media
    /// file and shown in the video editor as an interval. Times are seconds.
    /// </summary>
    public class FragmentToSkip
    {
        [XmlAttribute]
        public double startTime;

        [XmlAttribute]
        public double endTime;

        [XmlAttribute]
        public string title;

        [XmlAttribute]
        public VideoIntervalType type = VideoIntervalType.Ad;

        /// <summary>
        /// A fragment must start at or after 0 and end after it starts.
        /// </summary>
        [XmlIgnore]
        public bool IsValid
        {
            get { return startTime >= 0 && endTime > startTime; }
        }
    }
}
