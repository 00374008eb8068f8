namespace MediaManager.Model
{
	/// <summary>
	/// A place the media database keeps files on: the PC, an external device (phone, USB
	/// disk) or the virtual device that holds search results. Files of a disabled device are
	/// left out of the collection views.
	/// </summary>
	public class Device : EntityBase
	{
		public const string PC_DEVICE_ID = "PC";
		public const string SEARCH_RESULTS_DEVICE_ID = "SEARCH_RESULTS";

		public Device(string id, string name, string rootPath, bool isEnabled)
		{
			Id = id;
			Name = name;
			RootPath = rootPath;
			IsEnabled = isEnabled;
		}

		public string RootPath { get; set; }
		public bool IsEnabled { get; set; }
		public bool IsPc { get { return Id == PC_DEVICE_ID; } }
		public bool IsSearchResultsDevice { get { return Id == SEARCH_RESULTS_DEVICE_ID; } }
		public bool IsEjected { get; set; }
	}
}
