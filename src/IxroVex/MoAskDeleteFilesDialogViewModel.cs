using System.Collections.Generic;
using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// Data of the music organizer's question before files are deleted.
	/// </summary>
	public class MoAskDeleteFilesDialogViewModel : BindableObject
	{
		public List<string> FilePaths { get; } = new List<string>();

		/// <summary>
		/// Delete the files from disk too, not only from the library.
		/// </summary>
		public bool DeleteFromDisk { get; set; }
	}
}
