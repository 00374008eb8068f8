using System.Collections.Generic;
using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// Data of the dialog that shows the tags found on the internet for one file (old and new).
	/// </summary>
	public class AutoCompleteTags_NewTagsDialog_DataModel : BindableObject
	{
		public string FilePath { get; set; } = string.Empty;
		public Dictionary<string, string> OldTags { get; } = new Dictionary<string, string>();
		public Dictionary<string, string> NewTags { get; } = new Dictionary<string, string>();
	}
}
