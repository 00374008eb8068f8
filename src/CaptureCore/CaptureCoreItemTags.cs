/*
 * Holds music tags (artist, title, album, track number, genre, year) and episode data (movie type,
 * series, episode, season and episode numbers) for one item, and calls UIDelayedNotify with the
 * property name whenever a value really changes. Once setItemDisplayData has attached an
 * ItemDisplayData, later changes to the six music tags are also copied to it on the UI dispatcher.
 * Episode fields and PictureFilePath stay local to this object. The set overloads fill several
 * properties at once through the same setters, so each changed value notifies and forwards just as
 * if it were assigned alone.
 */
using System;
using System.Windows;

using ManagedInterfaces;

using BelsaTra;
using BelsaTra.Utils;

using SolneTor;

namespace CaptureCore
{
    public class CaptureCoreItemTags : BindableObject, ICaptureCoreItemTags
    {
        public CaptureCoreItemTags()
        {
        }

        public string Artist
        {
            get { return artist; }
            // Strings compare by value here, so assigning an equal value does nothing: no
            // notification and no UI write. The queued lambda reads the artist field when it runs,
            // not the value passed in. If "A" and then "B" are set quickly, both queued writes
            // store "B".
            set
            {
                if (artist != value)
                {
                    artist = value;
                    UIDelayedNotify("Artist");
                    if (attachedItemDisplayData != null)
                    {
                        // BeginInvoke queues the write to run later on the dispatcher's thread and
                        // returns at once, so the display data can lag the tag for a short time.
                        UIDispatcher.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            attachedItemDisplayData.Artist = artist;
                        }));
                    }
                }
            }
        }
        public string Title
        {
            get { return title; }
            // Follows the same compare, store, notify, forward steps as Artist.
            set
            {
                if (title != value)
                {
                    title = value;
                    UIDelayedNotify("Title");
                    if (attachedItemDisplayData != null)
                    {
                        UIDispatcher.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            attachedItemDisplayData.Title = title;
                        }));
                    }
                }
            }
        }
        public string Album
        {
            get { return album; }
            set
            {
                if (album != value)
                {
                    album = value;
                    UIDelayedNotify("Album");
                    if (attachedItemDisplayData != null)
                    {
                        UIDispatcher.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            attachedItemDisplayData.Album = album;
                        }));
                    }
                }
            }
        }
        public int TrackNumber
        {
            get { return trackNumber; }
            set
            {
                if (trackNumber != value)
                {
                    trackNumber = value;
                    UIDelayedNotify("TrackNumber");
                    if (attachedItemDisplayData != null)
                    {
                        UIDispatcher.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // A track number of 0 or below is shown as an empty string: 0 gives ""
                            // and 7 gives "7".
                            attachedItemDisplayData.TrackNumber = trackNumber > 0 ? trackNumber.ToString() : string.Empty;
                        }));
                    }
                }
            }
        }
        public string Genre
        {
            get { return genre; }
            set
            {
                if (genre != value)
                {
                    genre = value;
                    UIDelayedNotify("Genre");
                    if (attachedItemDisplayData != null)
                    {
                        UIDispatcher.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            attachedItemDisplayData.Genre = genre;
                        }));
                    }
                }
            }
        }
        public int Year
        {
            get { return year; }
            set
            {
                if (year != value)
                {
                    year = value;
                    UIDelayedNotify("Year");
                    if (attachedItemDisplayData != null)
                    {
                        UIDispatcher.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Unlike TrackNumber, Year is forwarded as a number unchanged, so an
                            // unset year of 0 reaches the display data as 0.
                            attachedItemDisplayData.Year = year;
                        }));
                    }
                }
            }
        }
        /// <summary>
        /// This is a plain auto-property. Setting it raises no notification and is not copied to
        /// the display data.
        /// </summary>
        public string PictureFilePath { get; set; }

        /// <summary>
        /// Assigns through the property setters in this order. Only values that differ notify, and
        /// when display data is attached each one queues its own dispatcher write.
        /// </summary>
        public void set(string artist, string title, string album, int trackNumber, string genre, int year)
        {
            Artist = artist;
            Title = title;
            Album = album;
            TrackNumber = trackNumber;
            Genre = genre;
            Year = year;
        }

        /// <summary>
        /// Genre and Year keep whatever they held before.
        /// </summary>
        public void set(string artist, string title, string album, int trackNumber)
        {
            Artist = artist;
            Title = title;
            Album = album;
            TrackNumber = trackNumber;
        }

        /// <summary>
        /// Fills only the episode fields. These setters notify but never touch the attached display
        /// data.
        /// </summary>
        public void set(MovieType type, string series, string episode, int seasonNr, int episodeNr)
        {
            MovieType = type;
            Series = series;
            Episode = episode;
            SeasonNr = seasonNr;
            EpisodeNr = episodeNr;
        }

        /// <summary>
        /// Both null and "" count as missing. A string of spaces counts as present.
        /// </summary>
        public bool hasArtist()
        {
            return !string.IsNullOrEmpty(artist);
        }

        public bool hasTitle()
        {
            return !string.IsNullOrEmpty(title);
        }

        public bool hasArtistOrTitle()
        {
            return !string.IsNullOrEmpty(artist) ||
                   !string.IsNullOrEmpty(title);
        }

        /// <summary>
        /// A year of 0 or below counts as unset.
        /// </summary>
        public bool hasYear()
        {
            return Year > 0;
        }
        
        /// <summary>
        /// item must be non-null, because it is dereferenced right after being stored. Unlike the
        /// setters, this copies all six music tags at once on the calling thread, not through the
        /// dispatcher. It replaces any earlier attachment, and later setter calls forward only to
        /// the new item.
        /// </summary>
        public void setItemDisplayData(ItemDisplayData item)
        {
            attachedItemDisplayData = item;
            attachedItemDisplayData.Artist = Artist;
            attachedItemDisplayData.Title = Title;
            attachedItemDisplayData.Genre = Genre;
            attachedItemDisplayData.Album = Album;
            attachedItemDisplayData.TrackNumber = TrackNumber > 0 ? TrackNumber.ToString() : string.Empty;
            attachedItemDisplayData.Year = Year;
        }

        /// <summary>
        /// The episode properties only notify and have no display-data counterpart.
        /// </summary>
        public MovieType MovieType
        {
            get { return movieType; }
            set
            {
                if (movieType != value)
                {
                    movieType = value;
                    UIDelayedNotify("MovieType");
                }
            }
        }
        public string Series
        {
            get { return series; }
            set
            {
                if (series != value)
                {
                    series = value;
                    UIDelayedNotify("Series");
                }
            }
        }
        public string Episode
        {
            get { return episode; }
            set
            {
                if (episode != value)
                {
                    episode = value;
                    UIDelayedNotify("Episode");
                }
            }
        }
        public int SeasonNr
        {
            get { return seasonNr; }
            set
            {
                if (seasonNr != value)
                {
                    seasonNr = value;
                    UIDelayedNotify("SeasonNr");
                }
            }
        }
        public int EpisodeNr
        {
            get { return episodeNr; }
            set
            {
                if (episodeNr != value)
                {
                    episodeNr = value;
                    UIDelayedNotify("EpisodeNr");
                }
            }
        }

        #region Fields
        private string artist;
        private string title;
        private string album;
        private int trackNumber;
        private string genre;
        private int year;
        /// <summary>
        /// Null until setItemDisplayData is called. Each music-tag setter checks it before queueing
        /// a UI write.
        /// </summary>
        private ItemDisplayData attachedItemDisplayData;
        private MovieType movieType;
        private string series;
        private string episode;
        private int seasonNr;
        private int episodeNr;
        #endregion
    }
}
