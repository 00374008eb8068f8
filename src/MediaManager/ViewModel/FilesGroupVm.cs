using System.Collections.Generic;
using System.Linq;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
	/// <summary>
	/// A group of media files of the collection shown under one name (artist, album, genre,
	/// category).
	/// </summary>
	public abstract class FilesGroupVm : EntityVm
	{
		protected FilesGroupVm(string name, IEnumerable<MediaFile> files)
			: base(null, name)
		{
			Files = files?.ToList() ?? new List<MediaFile>();
		}

		public List<MediaFile> Files { get; private set; }
		public int Count { get { return Files.Count; } }
	}
}
