using System.Collections.Generic;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
	/// <summary>
	/// The files of the collection that share one artist.
	/// </summary>
	public class ArtistVm : FilesGroupVm
	{
		public ArtistVm(string name, IEnumerable<MediaFile> files)
			: base(name, files)
		{
		}
	}
}
