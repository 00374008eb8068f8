using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// Data of the dialog where the user searches tags by hand (artist and title).
	/// </summary>
	public class AutoCompleteTags_ManualTagsSearchDialog_DataModel : BindableObject
	{
		public string FilePath { get; set; } = string.Empty;
		public string Artist { get; set; } = string.Empty;
		public string Title { get; set; } = string.Empty;
	}
}
