using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// Data of the dialog that asks how tags are searched (automatic or manual).
	/// </summary>
	public class AutoCompleteTags_SelectTagSearchMethodDialog_DataModel : BindableObject
	{
		public int FilesCount { get; set; }
		public AutoTagging.TagsSearchMethodType SelectedMethod { get; set; } = AutoTagging.TagsSearchMethodType.Automatic;
	}
}
