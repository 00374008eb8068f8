using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// Data of the dialog that asks how found tags are applied.
	/// </summary>
	public class AutoCompleteTags_SelectApplyTagsMethodDialog_DataModel : BindableObject
	{
		public int FilesWithNewTagsCount { get; set; }
		public AutoTagging.ApplyTagsMethodType SelectedMethod { get; set; } = AutoTagging.ApplyTagsMethodType.AskForEach;
	}
}
