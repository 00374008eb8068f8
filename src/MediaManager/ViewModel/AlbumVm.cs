using System.Collections.Generic;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
	/// <summary>
	/// The files of the collection that belong to one album of one artist.
	/// </summary>
	public class AlbumVm : FilesGroupVm
	{
		public AlbumVm(string name, string artist, IEnumerable<MediaFile> files)
			: base(name, files)
		{
			Artist = artist;
		}

		public string Artist { get; private set; }
	}
}
