using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxroVex.MM;

namespace MediaManager
{
	/// <summary>
	/// The organizer's file view: the folder shown and the media files in it.
	/// </summary>
	public class FileBrowserTabBusinessLogic : IFileBrowserTabBusinessLogic
	{
		public string CurrentFolder { get; private set; }

		/// <summary>
		/// Opens the folder; returns the media files in it (none when it does not exist).
		/// </summary>
		public List<string> BrowseTo(string folder)
		{
			CurrentFolder = folder;
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
				return new List<string>();
			return Directory.EnumerateFiles(folder)
				.Where(f => MediaDatabase.MediaDatabase.AudioExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())
					|| MediaDatabase.MediaDatabase.VideoExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
				.OrderBy(f => f, StringComparer.CurrentCultureIgnoreCase).ToList();
		}
	}
}
