namespace MediaManager.Model
{
	/// <summary>
	/// A file on the local disk given by its full path.
	/// </summary>
	public class RealFileInfo : IRealFileInfo
	{
		public RealFileInfo(string localPath)
		{
			LocalPath = localPath;
		}

		public string LocalPath { get; private set; }

		public bool Exists
		{
			get { return !string.IsNullOrEmpty(LocalPath) && System.IO.File.Exists(LocalPath); }
		}
	}
}
