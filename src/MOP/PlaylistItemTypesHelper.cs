/*
 * Classifies PlaylistItemTypes values into groups through fixed sets of enum members, with no
 * other state.
 */
namespace MOP {
	/// <summary>
	/// similar to method list GetPlaylist
	/// </summary>
	public static class PlaylistItemTypesHelper {
		/// <summary>
		/// True only for LastPL and LocalLastPL.
		/// </summary>
		public static bool IsLastPL(PlaylistItemTypes pl) {
			return (pl == PlaylistItemTypes.LastPL || pl == PlaylistItemTypes.LocalLastPL);
		}
		//check Tracks Menu->Save Playlist for checked
		public static bool IsSessionPL(PlaylistItemTypes pl) {
			// Six session playlist types give true, and every other value, including unlisted or
			// new members, gives false.
			switch (pl) {
				case PlaylistItemTypes.WishSessionPL:
				case PlaylistItemTypes.AutoripSessionPL:
				case PlaylistItemTypes.ConvertSessionPL:
				case PlaylistItemTypes.PodcastSessionPL:
				case PlaylistItemTypes.WebSessionPL:
				case PlaylistItemTypes.SearchSessionPL:
					return true;
				default:
					return false;
			}
		}
	}
}
