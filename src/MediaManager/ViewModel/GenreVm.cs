using System.Collections.Generic;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
	/// <summary>
	/// The files of the collection that share one genre.
	/// </summary>
	public class GenreVm : FilesGroupVm
	{
		public GenreVm(string name, IEnumerable<MediaFile> files)
			: base(name, files)
		{
		}
	}
}
