using System;
using SearchMusic;

namespace IxroVex.Templist
{
    /// <summary>
    /// A templist track that is tied to a concrete find: the plugin that found it, where (the
    /// resolving information), whether it is a video and how long it is.
    /// </summary>
    public class PhysicalTrack : TemplistTrack
    {
        public PhysicalTrack(string artist, string title, string trackUid, SearchPluginInfo plugin, jData.media.ResolvingInformation resolvingInformation, bool isVideo, TimeSpan duration)
            : base(artist, title, trackUid)
        {
            Plugin = plugin;
            ResolvingInformation = resolvingInformation;
            IsVideo = isVideo;
            Duration = duration;
        }

        public SearchPluginInfo Plugin { get; set; }
        public jData.media.ResolvingInformation ResolvingInformation { get; set; }
        public bool IsVideo { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
