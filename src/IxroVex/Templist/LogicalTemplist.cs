using System.Collections.Generic;

namespace IxroVex.Templist
{
    /// <summary>
    /// A templist as the program holds it before it is uploaded: a name and the tracks in order.
    /// </summary>
    public class LogicalTemplist
    {
        public LogicalTemplist(string name)
        {
            Name = name;
        }

        public LogicalTemplist(string name, IEnumerable<TemplistTrack> tracks)
            : this(name)
        {
            if (tracks != null)
                Tracks.AddRange(tracks);
        }

        public string Name { get; set; }
        public List<TemplistTrack> Tracks { get; } = new List<TemplistTrack>();
    }
}
