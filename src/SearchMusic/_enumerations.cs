/*
 * Enumerations for music search: record choices, music taste options, search tabs, view kinds and
 * result sort orders.
 */
using System.Collections.Generic;

namespace SearchMusic
{
		#region RecordChoiceType
		public enum RecordChoiceType
		{
			None, AddLinkToMOP, Record
		}
		#endregion

		#region eMusicTasteOption
		public enum eMusicTasteOption
		{
			topCharts,
		similarTo,
		genre,
		radioStation
		} // eMusicTasteOption
		#endregion

		#region SearchTabType
		public enum SearchTabType
		{
			/// <summary>
			/// Tabs are numbered explicitly, so casts to and from int keep each tab's number fixed;
			/// NoSelection is zero and so the default.
			/// </summary>
			NoSelection = 0,
		  Search = 1,
		  TopArtists = 2,
		  OwnArtists = 3,
		  Charts = 4,
		  MusicZoom = 5,
		  Wishes = 6
		} // SearchTabType
		#endregion

    #region SearchViewType
    public enum SearchViewType
    {
		  List,
			Albums,
			News
    } // enum SearchViewType
    #endregion

		#region SearchResultsSortMethod
		public enum SearchResultsSortMethod
		{
			/// <summary>
			/// byPopularity is zero and so the default sort; byTitleAZ follows as one.
			/// </summary>
			byPopularity = 0,
			byTitleAZ
		}
		#endregion
}//namespace
