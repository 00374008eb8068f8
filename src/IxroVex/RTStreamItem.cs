/*
 * Holds the descriptive data of one stream, filled in either by the three-argument constructor or
 * by the init methods. initFromStream first sets the base fields through initFromStreamBase, then
 * the station, logo color, cut quality, favorite and genre fields. The static helpers take numeric
 * IDs out of prefixed UID strings.
 */
using System;
using System.Collections.Generic;
using jData.broadcaststream.radio;
using jData;
using IxroVex.Utils;

namespace IxroVex
{
	public class RTStreamItem
	{
		#region "Stream-Data-Holder"
		public ExtendedStreamData extendedStreamData = null;
		#endregion

		#region Member
		protected List<string> genreNames = new List<string>();
		#endregion

		#region STATICS
		protected static string STREAM_UID_PREFIX = "radio_stream_";
		protected static string STATION_UID_PREFIX = "radio_station_";
		public enum FavoriteType
		{
			none = 0,
			favored = 1,
			siblingFavored = 2,
			favoredElsewhere = 3,
			siblingFavoredElsewhere = 4,
		}
		#endregion
		#region CTOR & Co
		public RTStreamItem()
		{ }
		public RTStreamItem(jData.broadcast.radio.Stream stream)
		{
			initFromStream(stream);
		}
		public RTStreamItem(string stationUid, string streamUid, string streamName)
		{
			StationUID = stationUid;
			StreamUID = streamUid;
			StreamName = streamName;
		} 
		#endregion

		#region Public Properties
		public string StreamName { get; private set; }
		public string StreamUID { get; private set; }
		public int StreamID { get; private set; }
		public string StationUID { get; private set; }
		public int StationID { get; private set; }
		public string WebSite { get; private set; }
		public string Country { get; private set; }
		public int Bitrate { get; private set; }
		public eRadioStreamType StreamType { get; private set; }
		public int Ranking { get; private set; }
		public int CutQuality { get; private set; }
		public bool PerfectCut { get; private set; }
		public bool IsBroadcastStation { get; private set; }
		public string DisplayedStreamType { get; private set; }
		public string LogoUrl { get; private set; }
		public string StationLogoAccentColorAsString { get; private set; }
		public FavoriteType FavType { get; private set; }
		public bool IsFavorite { get; private set; }
		public List<string> FavLists { get; private set; }
		public bool IsBlackedListed { get; private set; }
		public List<string> GenreNames
		{
			get { return genreNames; }
		}

		public bool HasPrerollAds { get; private set; }
		#endregion

		#region Public Methods IO
		public bool IsInvalidServerItem()
		{
			if (Bitrate == 0 || StreamType == eRadioStreamType.UNKOWN || string.IsNullOrEmpty(StreamUID))
			{
				return true;
			}
			return false;
		}
		#endregion
		/// <summary>
		/// Parses whatever follows the last prefix occurrence; for example, "radio_stream_123"
		/// gives 123. Returns -1 when the prefix is missing, and 0 when the rest is not a number,
		/// because int.TryParse sets its out value to 0 on failure. The input must not be null.
		/// </summary>
		public static int StreamUIdToStreamId(string streamUID)
		{
			int resValue = -1;
			int pos = streamUID.LastIndexOf(STREAM_UID_PREFIX);
			if (pos >= 0)
			{
				int.TryParse(streamUID.Substring(pos + STREAM_UID_PREFIX.Length), out resValue);
			}
			return resValue;
		}

		/// <summary>
		/// Works like StreamUIdToStreamId, but with the station prefix.
		/// </summary>
		public static int StationUIdToStstationId(string stationUID)
		{
			int resValue = -1;
			int pos = stationUID.LastIndexOf(STATION_UID_PREFIX);
			if (pos >= 0)
			{
				int.TryParse(stationUID.Substring(pos + STATION_UID_PREFIX.Length), out resValue);
			}
			return resValue;
		}

		public void initFromExtendedStreamBase(ExtendedStreambase exStreamBase)
		{
			initFromStreamBase(exStreamBase);
			extendedStreamData = AutoRipServerListParser.ParseExtendedStreamBase(exStreamBase);
		}
		private void initFromStreamBase(jData.broadcast.radio.StreamBase streamBase)
		{
			StreamUID = streamBase.streamUID;
			StreamName = streamBase.name;
			Bitrate = streamBase.bitrate;
			// The raw integer is cast to the enum without a check, so a value outside the enum's
			// range is kept as it is.
			StreamType = (eRadioStreamType)streamBase.streamType;
			StreamID = StreamUIdToStreamId(StreamUID);
		}
		public void initFromStream(jData.broadcast.radio.Stream stream)
		{
			initFromStreamBase(stream);
			Ranking = stream.ranking;
			CutQuality = ChangeCutQuality(stream.cutQuality);
			WebSite = stream.web;
			StationUID = stream.stationUID;
			DisplayedStreamType = stream.streamDisplayType;
			StationID = StationUIdToStstationId(StationUID);
			StationLogoAccentColorAsString = stream.logoDominantColor;
			if (string.IsNullOrEmpty(StationLogoAccentColorAsString))
			{
				StationLogoAccentColorAsString = "#FF00FF";
			}

			// Prefixes an opaque alpha to the color. The default "#FF00FF" turns into "#FFFF00FF"
			// and then into "#00000000", which is fully transparent; a real "#RRGGBB" becomes
			// "#FFRRGGBB". A stream whose color really is "#FF00FF" also ends up transparent.
			StationLogoAccentColorAsString = StationLogoAccentColorAsString.Replace("#", "#FF").Replace("#FFFF00FF", "#00000000"); /*#FFFF00FF = ALPA+0X#FF+0x00FF*/
			 
			Country = stream.country != null ? stream.country.ToLower() : null;
			PerfectCut = stream.perfectCuts == 0 ? false : true;
			// A broadcast station never has PerfectCut, whatever the stream reports.
			IsBroadcastStation = stream.isSimulcast == 0 ? false : true;
			if (IsBroadcastStation)
			{
				PerfectCut = false;
			}

			FavType = FavoriteType.none;
			FavoriteType favt;
			// Matching ignores case; an empty or unknown string leaves FavType as none.
			// Enum.TryParse also accepts numeric strings.
			if(!string.IsNullOrEmpty(stream.favoriteType) && Enum.TryParse<FavoriteType>(stream.favoriteType, true, out favt))
			{
				FavType = favt;
			}
			if (FavType == FavoriteType.favored || FavType == FavoriteType.siblingFavored)
			{
				IsFavorite = true;
			}
			FavLists=stream.favoriteLists;
			if (stream.genreNames != null)
			{
				// The list is never cleared, so each further call to initFromStream appends the
				// genres again.
				genreNames.AddRange(stream.genreNames);
			}
			LogoUrl = stream.logo;
			IsBlackedListed = stream.isBlacklisted == 0 ? false : true;
			HasPrerollAds = stream.hasPrerollAds;
		}
		/// <summary>
		/// Maps raw quality onto four levels: 0 stays 0, values up to 69 (negatives too) become 30,
		/// exactly 70 becomes 60, and anything higher becomes 80; for example, 85 gives 80.
		/// </summary>
		private static int ChangeCutQuality(int cutQuality)
		{
			if (cutQuality == 0)
				return 0;
			if (cutQuality < 70)
				return 30;
			if (cutQuality == 70)
				return 60;
			return 80;
		}
		
		public override string ToString()
		{
			return string.Format("StreamUID {0} Name:{1} Bitrate:{2} StreamType:{3}", StreamUID, StreamName, Bitrate, StreamType.ToString());
		}

		/// <summary>
		/// Looks the path up synchronously through the image cache on every read; nothing is stored
		/// in this object.
		/// </summary>
		public string LogoLocalFilePath
		{
			get
			{
				return ImageCache.Instance.GetLocalPathSync(LogoUrl);
			}
		}
	}
}
