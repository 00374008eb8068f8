using System;

namespace MediaManager.Model
{
	/// <summary>
	/// A track, video or other media file of the media database with its tags. A search result
	/// added to the collection (a link) is a MediaFile too, flagged IsSearchResult. ArtistToUse is
	/// the artist the collection groups the file under: the album artist if set, otherwise the
	/// artist, null when neither is known.
	/// </summary>
	public class MediaFile : FileBase
	{
		public string TormeraId { get; set; }
		public string Artist { get; set; }
		public string AlbumArtist { get; set; }
		public string Title { get; set; }
		public string Album { get; set; }
		public string Genre { get; set; }
		public int Year { get; set; }
		public int TrackNumber { get; set; }
		public TimeSpan Duration { get; set; }
		public int Rating { get; set; }
		public bool IsReviewed { get; set; }
		public bool IsVideo { get; set; }
		/// <summary>
		/// Movies and entertainment (films, series, shows) rather than music.
		/// </summary>
		public bool IsMae { get; set; }
		public bool IsSearchResult { get; set; }
		/// <summary>
		/// Web address of the page a search result was found on.
		/// </summary>
		public string SourceUrl { get; set; }
		public string SessionName { get; set; }
		public int SessionId { get; set; }
		public string CoverPath { get; set; }

		public VideoInfo Video { get; } = new VideoInfo();

		private ManagedInterfaces.MediaTypes? mediaType;
		/// <summary>
		/// Kind of media; unless set (karaoke, TV series), video or audio after IsVideo.
		/// </summary>
		public ManagedInterfaces.MediaTypes MediaType
		{
			get { return mediaType ?? (IsVideo ? ManagedInterfaces.MediaTypes.Video : ManagedInterfaces.MediaTypes.Audio); }
			set { mediaType = value; }
		}

		public bool IsMusic
		{
			get { return !IsMae; }
		}

		public bool IsAudio
		{
			get { return !IsVideo; }
		}

		public string ArtistToUse
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(AlbumArtist))
					return AlbumArtist.Trim();
				if (!string.IsNullOrWhiteSpace(Artist))
					return Artist.Trim();
				return null;
			}
		}

		public override string Name
		{
			get { return string.IsNullOrEmpty(base.Name) ? (string.IsNullOrEmpty(Artist) ? Title : Artist + " - " + Title) : base.Name; }
			set { base.Name = value; }
		}
	}
}
