using System;

namespace MediaManager.Model
{
	/// <summary>
	/// A file of the media database on one of its devices. FileInfo tells where the file really is
	/// (an IRealFileInfo for files on a disk; search results and links have none).
	/// </summary>
	public abstract class FileBase : EntityBase
	{
		public Device Device { get; set; }
		public object FileInfo { get; set; }
		public long Size { get; set; }
		public DateTime DateAdded { get; set; } = DateTime.Now;

		/// <summary>
		/// Local path of the file, or null when it is not a file on a disk.
		/// </summary>
		public string Path
		{
			get { return (FileInfo as IRealFileInfo)?.LocalPath; }
		}

		public string FileName
		{
			get { return string.IsNullOrEmpty(Path) ? Name : System.IO.Path.GetFileName(Path); }
		}

		public string Extension
		{
			get { return string.IsNullOrEmpty(Path) ? string.Empty : System.IO.Path.GetExtension(Path).ToLowerInvariant(); }
		}
	}
}
