using System.Collections.Generic;

namespace MediaManager.Model
{
	/// <summary>
	/// A playlist the user made; its entries keep their order.
	/// </summary>
	public class UserPlaylist : EntityBase
	{
		public List<PlaylistEntry> Entries { get; } = new List<PlaylistEntry>();
	}
}
