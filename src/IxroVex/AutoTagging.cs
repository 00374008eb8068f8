namespace IxroVex
{
	/// <summary>
	/// Choices of the autotagging dialogs (completing tags of media files from the internet).
	/// </summary>
	public static class AutoTagging
	{
		public enum TagsSearchMethodType
		{
			Cancel,
			Automatic,
			Manual
		}

		public enum ApplyTagsMethodType
		{
			Cancel,
			ApplyAll,
			AskForEach
		}

		public enum ProgressDialogResultType
		{
			Finished,
			Cancelled,
			Error
		}

		public enum UseSingleFileResultType
		{
			Use,
			Skip,
			UseForAll,
			SkipAll,
			Cancel
		}
	}
}
