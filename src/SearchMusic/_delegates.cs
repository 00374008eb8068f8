/*
 * Delegates for a show-all request on a group ID, and for building search result data from a list
 * item and its parent group.
 */
namespace SearchMusic
{
	public delegate void ShowAllHandler(int groupID);

	internal delegate SearchResultData BuildSearchResultDelegate(jData.ListItem searchResultOrLocalTrack, SearchMusicGroupBase parentGroup);

}
