/*
 * Keeps the category and file currently selected on the movies and entertainment tab and raises
 * SelectionChanged after every change. Moving to a category clears the file selection, and
 * ShownFiles returns a new empty list when no category is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxroVex.MM;
using MediaManager.Model;
using MediaManager.ViewModel;

namespace MediaManager
{
	/// <summary>
	/// The organizer's movies and entertainment tab: the category shown and the file selected.
	/// </summary>
	public class MaeTabBusinessLogic : IMaeTabBusinessLogic
	{
		public CategoryVm CurrentCategory { get; private set; }
		public MediaFileVm SelectedFile { get; private set; }

		public List<MediaFile> ShownFiles
		{
			get { return CurrentCategory?.Files ?? new List<MediaFile>(); }
		}

		public event EventHandler SelectionChanged;

		public void BrowseToCategory(CategoryVm category)
		{
			CurrentCategory = category;
			SelectedFile = null;
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		public void BrowseToFile(MediaFileVm file)
		{
			SelectedFile = file;
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
