// Replaces the server's data model library (jData.dashboard, jData.globalsearch, jData.favorites,
// jData.broadcaststream): the dashboard start view, the global search view, favourite lists and the
// stream data the recorder gets from the Tormera server.
using System;
using System.Collections.Generic;

namespace jData.dashboard
{
	/// <summary>The dashboard's start view: broadcast items plus proposed artists and compilations.</summary>
	public class StartView : jData.broadcast.BrowseListView
	{
		public List<jData.media.Artist> artists;
		public List<jData.media.Compilation> compilations;
	}
}

namespace jData.globalsearch
{
	/// <summary>The answer to a search over all areas.</summary>
	public class ListView : jData.broadcast.BrowseListView
	{
		public List<jData.media.Artist> artists;
		public List<jData.media.Compilation> compilations;
		public List<jData.media.Track> tracks;
		public List<jData.media.Track> tracksForAnyArtist;
	}
}

namespace jData.favorites
{
	/// <summary>A favourite list of the user.</summary>
	public class Favlist : CommonDataListItem
	{
		public string favlistUID;
		public string name;
		public int colorIndex;
		public bool isActive;
		public int countFavorites;
	}
}

namespace jData.broadcaststream
{
	/// <summary>A position in a stream: the byte sequence there and the byte count from the track begin.</summary>
	public class StreamPosition
	{
		/// <summary>Base64 of the bytes at the position, searched for in the recorded buffer.</summary>
		public string characteristicSequence;
		/// <summary>Bytes from the track begin to this position, as the server counted them.</summary>
		public long bytecountLocal;
	}
}

namespace jData.broadcaststream.radio
{
	/// <summary>A stream with what the recorder needs to cut it: mirrors, silence and search windows.</summary>
	public class ExtendedStreambase : jData.broadcast.radio.StreamBase
	{
		public List<string> mirrors;
		public int silenceLength;
		public int offsetFromTagChange;
		public int preSearchWindowSize;
		public int postSearchWindowSize;
		public int prePad;
		public int postPad;
	}
}
