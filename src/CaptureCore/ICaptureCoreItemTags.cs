/*
 * Describes the editable tags of a captured item as change-notifying properties, in two groups:
 * song tags (artist, title, album, track, genre, year, picture path) and video tags (movie type,
 * series, episode, season and episode numbers). Overloads set either group in one call, checks
 * report which tags are present, and setItemDisplayData takes an ItemDisplayData.
 */
using System.ComponentModel;
using SolneTor;

namespace CaptureCore
{
    /// <summary>
    /// Tags of a captured song or video (CaptureCoreItemTags).
    /// </summary>
    public interface ICaptureCoreItemTags : INotifyPropertyChanged
    {
        string Artist { get; set; }
        string Title { get; set; }
        string Album { get; set; }
        int TrackNumber { get; set; }
        string Genre { get; set; }
        int Year { get; set; }
        string PictureFilePath { get; set; }

        MovieType MovieType { get; set; }
        string Series { get; set; }
        string Episode { get; set; }
        int SeasonNr { get; set; }
        int EpisodeNr { get; set; }

        void set(string artist, string title, string album, int trackNumber, string genre, int year);
        void set(string artist, string title, string album, int trackNumber);
        void set(MovieType type, string series, string episode, int seasonNr, int episodeNr);
        bool hasArtist();
        bool hasTitle();
        bool hasArtistOrTitle();
        bool hasYear();
        void setItemDisplayData(ItemDisplayData item);
    }
}
