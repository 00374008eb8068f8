using System.Collections.Generic;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
	/// <summary>
	/// The files of the collection that share one category.
	/// </summary>
	public class CategoryVm : FilesGroupVm
	{
		public CategoryVm(string name, IEnumerable<MediaFile> files)
			: base(name, files)
		{
		}
	}
}
