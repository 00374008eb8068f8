using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// Data of the autotagging progress dialog.
	/// </summary>
	public class AutoCompleteTags_ProgressDialog_DataModel : BindableObject
	{
		private int filesDone;
		public int FilesDone
		{
			get { return filesDone; }
			set { SetAndNotify(ref filesDone, value); }
		}

		public int FilesTotal { get; set; }

		public string CurrentFile { get; set; } = string.Empty;
	}
}
