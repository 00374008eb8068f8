/*
 * Turns one stream list entry into a bindable row. The constructor copies the stream data into an
 * RTStreamItem and sets the station logo and flag. It also copies the artist, title and age of the
 * track that is playing. Activity flags and server status are not owned here: RTRippingItem pushes
 * them in through UpdateFlagsFromRippingItem and ServerStatus, and its UpdateAgesGUIItems sets Age
 * and ContinuousAge. Each setter notifies the derived properties that read its field, such as
 * TrackName, TrackTime and IsTrackTimeVisible, so bound views refresh. Equality and hashing use
 * only the stream UID.
 */
using System;
using System.Linq;
using jData;
using jData.broadcast.radio;

namespace IxroVex
{
	public class RTListServerItem : RTListItem, IEquatable<RTListServerItem>
	{
		public static readonly int MANUAL_MASK_STATION_ID = 2000000000;
		protected RTStreamItem _streamItem = new RTStreamItem();

		protected int age = 0;
		protected int continuous_age = 0;
		protected bool preciseAge = true;
		protected string remote_artist = null;
		protected string remote_title = null;
		protected TimeSpan trackTime;
		protected bool isListening = false;
		protected bool isDownloading = false;
		protected bool isWishHunting = false;
		protected eServerStatus serverStatus = eServerStatus.idle;

		public RTListServerItem()
		{ }
		/// <summary>
		/// MemberwiseClone is shallow, so the copy shares this item's RTStreamItem and cached
		/// display object; a change made to either through one item is seen by the other.
		/// </summary>
		public RTListServerItem Clone()
		{
			return MemberwiseClone() as RTListServerItem;
		}
		public RTListServerItem(StreamListItem streamListItem)
			: base(streamListItem)
		{
			if (streamListItem != null)
			{
				if (streamListItem.stream != null)
				{
					initItemFromStream(streamListItem.stream);
				}
				if (streamListItem.currentlyPlaying != null)
				{
					initFromTrackTagsPlayingOnStream(streamListItem.currentlyPlaying);
				}
				// Without track tags there is no precise age, so PreciseAge turns false and
				// RTRippingItem.UpdateAgesGUIItems computes Age from its own start stamp instead.
				if (streamListItem.currentlyPlaying == null)
				{
					PreciseAge = false;
				}
				CanonicalWebURL = streamListItem.canonicalWebURL;
			}
		}
		private void initItemFromStream(Stream stream)
		{
			_streamItem.initFromStream(stream);
			StationLogo = stream.logo;
			StationCountryFlag = stream.flag;
		}
		private void initFromTrackTagsPlayingOnStream(TrackTagsPlayingOnStream currentlyPlaying)
		{
			if (currentlyPlaying != null)
			{
				remote_artist = currentlyPlaying.artist;
				remote_title = currentlyPlaying.title;
				PreciseAge = currentlyPlaying.preciseAge;
				// An imprecise age on a running server is zeroed, because UpdateAgesGUIItems
				// recomputes it from the stored start stamp; in every other case the age sent with
				// the tags is kept.
				if (PreciseAge == false && ServerStatus == eServerStatus.running)
				{
					// Attention, anschalten, Login aktualisiert die Liste, das ist 'z.B:' zu spät!!! 
					Age = 0;
				}
				else {
					Age = currentlyPlaying.age;
				}
				ArtistUID = currentlyPlaying.artistUID;
				AlbumCover = currentlyPlaying.coverURL;
			}
		}

		public RTStreamItem StreamItem
		{
			get
			{
				return _streamItem;
			}
		}

		public string getLivingItemBroadcastUID()
		{
			return StreamItem.StreamUID;
		}

		Radio_LivingItemDisplayData livingItemDisplayData = null;

		/// <summary>
		/// The display object is built lazily, and only once the stream has a UID, so this returns
		/// null until then. Once it exists, every call refreshes the playing state, the play-time
		/// visibility, the view path and the navigation URL from the current values.
		/// </summary>
		public override SolneTor.ItemDisplayData getDisplayItem()
		{
			if (livingItemDisplayData == null && IsValidStream)
			{
				livingItemDisplayData = new Radio_LivingItemDisplayData(getLivingItemBroadcastUID(), StreamItem, ResourceName, ViewPath, NavigationUrl);
				livingItemDisplayData.PreciseAge = PreciseAge;
				livingItemDisplayData.ShowPlayTime = IsTrackTimeVisible;
			}
			if (livingItemDisplayData != null)
			{
				livingItemDisplayData.IsPlaying = IsListening;
				livingItemDisplayData.ShowPlayTime = IsTrackTimeVisible;
				livingItemDisplayData.Path = ViewPath;
				livingItemDisplayData.LivingItemNavigationUrl = NavigationUrl;
			}
			return livingItemDisplayData;
		}
		/// <summary>
		/// Replaces the cached object, so getDisplayItem returns it from now on instead of building
		/// its own. RTRippingItem calls this to make all of its rows share one object.
		/// </summary>
		public void setLivingItemDisplayData(Radio_LivingItemDisplayData itemDisplayData)
		{
			livingItemDisplayData = itemDisplayData;
			livingItemDisplayData.setAttachedTabPlayingItem(this);
		}

		string albumCover = null;
		public string AlbumCover
		{
			get { return albumCover; }
			private set { SetAndNotify<string>(ref albumCover, value, "AlbumCover"); }
		}
		string stationLogo = null;
		public string StationLogo
		{
			get { return stationLogo; }
			set { SetAndNotify<string>(ref stationLogo, value, "StationLogo"); }
		}
		string stationCountryFlag = null;
		public string StationCountryFlag
		{
			get { return stationCountryFlag; }
			set { SetAndNotify<string>(ref stationCountryFlag, value, "StationCountryFlag"); }
		}
		public override bool IsNavigable
		{
			get
			{
				return false;
			}
		}
		public override string Name
		{
			get
			{
				if (!IsValidStream)
					return null;
				return StreamItem.StreamName;
			}
		}
		public override bool IsDownloading
		{
			// Reads false for an item without a stream UID even when the flag is set. The setter
			// stores the raw flag and notifies TrackTime and TrackName, because both depend on
			// activity.
			get { return IsValidStream && isDownloading; }
			set
			{
				if (isDownloading != value)
				{
					isDownloading = value;
					Notify("IsDownloading");
					Notify("TrackTime");
					Notify("TrackName");
				}
			}
		}
		public override bool IsWishHunting
		{
			get { return isWishHunting; }
			set
			{
				if (value != isWishHunting)
				{
					isWishHunting = value;
					Notify("IconIndexStationType");
					Notify("TrackName"); // so that the correct 'title' anmerkung is shown ("Title will be played again"
				}
			}
		}
		public bool IsValidStream
		{
			get
			{
				if (StreamItem != null && StreamItem.StreamUID != null)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Called when the server switches to running. Only imprecise ages restart from zero;
		/// precise ages from track tags are kept.
		/// </summary>
		public void ResetPlayTimeValue()
		{
			if (PreciseAge == false)
				Age = 0;
		}
		public eServerStatus ServerStatus
		{
			get { return serverStatus; }
			set
			{
				if (value != serverStatus)
				{
					serverStatus = value;
					Notify("ServerStatus");
					Notify("TrackName");
					Notify("IsTrackTimeVisible");
				}
			}
		}
		/// <summary>
		/// Each call adds one second. Age always grows; continuous_age grows only for a continuous
		/// recording that is listening or downloading. Example: three calls on an inactive
		/// continuous item add 3 to Age and leave ContinuousAge as it was.
		/// </summary>
		public void IncreaseAge()
		{
			if (IsContinous && IsActive)
			{
				++continuous_age;
			}
			++age;
			Notify("TrackTime");
		}
		public int ContinuousAge
		{
			get { return continuous_age; }
			set
			{
				if (continuous_age != value)
				{
					continuous_age = value;
					Notify("TrackTime");
				}
			}

		}
		/// <summary>
		/// True when the item is active and either continuous or timer-driven. It is also true
		/// whenever both artist and title are known, whether the item is active or not.
		/// </summary>
		public bool IsTrackTimeVisible
		{
			get
			{
				if (IsActive)
				{
					if (IsContinous || IsRecordingTimer)
					{
						return true;
					}
				}
				if(!string.IsNullOrEmpty(ArtistName) && !string.IsNullOrEmpty(TitleName))
				{
					return true;
				}
				return false;
			}
		}
		public bool IsArtistOrTrackInfoAvailable
		{
			get
			{
				if (!string.IsNullOrEmpty(ArtistName) && !string.IsNullOrEmpty(TitleName))
				{
					return true;
				}
				return false;
			}
		}
		public string ArtistUID { get; set; }

		public bool PreciseAge
		{
			get { return preciseAge; }
			set
			{
				if (preciseAge != value)
				{
					preciseAge = value;
					Notify("PreciseAge");
					Notify("IsTrackTimeVisible");
				}
			}
		}
		public int Age
		{
			get { return age; }
			set
			{
				if (age != value)
				{
					age = value;
					Notify("TrackTime");
					Notify("IsTrackTimeVisible");
				}
			}
		}
		public string ArtistName
		{
			get { return remote_artist; }
			set
			{
				if (remote_artist != value)
				{
					remote_artist = value;
					Notify("ArtistName");
				}
			}
		}
		public string TitleName
		{
			get { return remote_title; }
			set
			{
				if (remote_title != value)
				{
					remote_title = value;
					Notify("TitleName");
				}
			}
		}

		/// <summary>
		/// Continuous recordings show the time since the recording began; all other items show the
		/// age of the current track. For example, continuous_age 125 gives 00:02:05.
		/// </summary>
		public TimeSpan TrackTime
		{
			get
			{
				if (IsContinous)
				{
					return TimeSpan.FromSeconds(continuous_age);
				}
				return TimeSpan.FromSeconds(age);
			}
		}
		public bool IsActive
		{
			get { return IsListening | IsDownloading; }
		}

		public bool IsListening
		{
			get
			{
				return isListening;
			}
			set
			{
				if (isListening != value)
				{
					isListening = value;
					// Keeps the base IsPlaying in step and reports the new state under the stream
					// UID to the display-and-player singleton.
					IsPlaying = value;
					ItemDisplayAndPlayerBusinessLogic.Instance.onPlayingStateChanged(getLivingItemBroadcastUID(), value);
					Notify("TrackName");
					Notify("TrackTime");
				}
			}
		}

		public string Genres
		{
			get
			{
				if (StreamItem != null && StreamItem.GenreNames != null && StreamItem.GenreNames.Count > 0)
				{
					return string.Join(",", StreamItem.GenreNames.ToArray());
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Statuses other than running and idle always hide the name. Within those two, the name
		/// shows for continuous items, when artist and title are both present, or when the stream
		/// has at least one genre.
		/// </summary>
		public bool IsTrackNameVisible()
		{
			/*
			filter the "no server running" text
				(instead of the "running" text we always show the last track info)
			*/
			if ((ServerStatus == eServerStatus.running || ServerStatus == eServerStatus.idle))
			{
				if (IsContinous)
				{
					return true;
				}
				if (!string.IsNullOrEmpty(ArtistName) && !string.IsNullOrEmpty(TitleName))
				{
					return true;
				}
				else if(StreamItem != null && StreamItem.GenreNames != null && StreamItem.GenreNames.Count>0)
				{
					return true;
				}
			}
			return false;
		}
		bool isRecordingJob = false;
		public bool IsRecordingTimer
		{
			get { return isRecordingJob; }
			set
			{
				SetAndNotify<bool>(ref isRecordingJob, value, "TrackName");
			}
		}

		/// <summary>
		/// Worked case: a continuous item with no artist and no genres is visible but falls through
		/// to Genres, which yields an empty string. With artist "A" and title "B" the result is "A
		/// - B".
		/// </summary>
		public string TrackName { get { return !IsTrackNameVisible() ? string.Empty : IsArtistOrTrackInfoAvailable ? ArtistName + " - " + TitleName : Genres; } }
		bool isContinous = false;
		public bool IsContinous
		{
			get { return isContinous; }
			set { SetAndNotify<bool>(ref isContinous, value, "TrackName"); }
		}
		/// <summary>
		/// Blacklisting takes precedence over everything else. Wish hunting comes next, with its
		/// own index for favored and sibling-favored streams. Otherwise the favorite type chooses
		/// the index, and 0 is returned when none of the cases match.
		/// </summary>
		public int IconIndexStationType
		{
			get
			{
				if (StreamItem.IsBlackedListed)
				{
					return 3;
				}
				else if (IsWishHunting)
				{
					if(StreamItem.FavType==RTStreamItem.FavoriteType.favored || StreamItem.FavType==RTStreamItem.FavoriteType.siblingFavored )
					{
						return 4;
					}
					return 1;
				}
				else if (StreamItem.FavType == RTStreamItem.FavoriteType.favored)
				{
					return 2;
				}
				else if (StreamItem.FavType == RTStreamItem.FavoriteType.favoredElsewhere)
				{
					return 7;
				}
				else if (StreamItem.FavType == RTStreamItem.FavoriteType.siblingFavored)
				{
					return 8;
				}
				else if (StreamItem.FavType == RTStreamItem.FavoriteType.siblingFavoredElsewhere)
				{
					return 9;
				}
				return 0;
			}
		}

		RecordingStateType recordingState = RecordingStateType.NONE;
		public RecordingStateType RecordingState
		{
			get { return recordingState; }
			set
			{
				SetAndNotify<RecordingStateType>(ref recordingState, value, "RecordingState", "TrackName");
			}
		}

		bool hasHistory = false;
		public bool HasSongHistory
		{
			get { return hasHistory; }
			set
			{
				if (value != hasHistory)
				{
					hasHistory = value;
					Notify("HasSongHistory");
				}
			}
		}

		public string CanonicalWebURL { get; private set; }

		#region IEquatable<RTListServerItem> Members

		public override bool Equals(object obj)
		{
			if (obj is RTListServerItem)
			{
				return Equals((RTListServerItem)obj);
			}
			return false;
		}


		/// <summary>
		/// Two items whose stream UIDs are both null count as equal, and GetHashCode gives both the
		/// value 1, so hashing stays consistent with equality.
		/// </summary>
		public bool Equals(RTListServerItem other)
		{
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// the StreamItem is a definitive value in O'Radio
			return StreamItem.StreamUID == other.StreamItem.StreamUID;
		}

		public override int GetHashCode()
		{
			if (StreamItem != null && StreamItem.StreamUID != null)
			{
				return StreamItem.StreamUID.GetHashCode();
			}
			return 1;
		}
		#endregion
		#region Send-State-Changes-Methods

		/// <summary>
		/// Each setter notifies only on a change, so repeated calls with unchanged flags raise no
		/// events. RecordingState becomes WITH_TRACK when the ripper has a valid track or records
		/// continuously.
		/// </summary>
		public void UpdateFlagsFromRippingItem(RTRippingItem rippingItem)
		{
			IsDownloading = rippingItem.IsDownloading;
			IsListening = rippingItem.IsListening;
			IsWishHunting = rippingItem.IsWishHunting;
			IsContinous = rippingItem.IsContinous;
			IsRecordingTimer = rippingItem.IsRecordingTimer;
			RecordingState = rippingItem.HasValidTrack || rippingItem.IsContinous ? RecordingStateType.WITH_TRACK : RecordingStateType.NONE;
			ServerStatus = rippingItem.ServerStatus;
		}
		#endregion
		public override string ToString()
		{
			string result = "\t" + base.ToString();
			if (StreamItem != null)
			{
				result += "\r\n\tStreamItem-> " + StreamItem.ToString();
			}
			result += "\r\n\tTrackInfo-> Artist:" + ArtistName + " Title:" + TitleName + " Age:" + Age.ToString();

			return result;
		}
	}
}
