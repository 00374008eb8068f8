namespace MediaManager.Model
{
	/// <summary>
	/// Location of a file that really exists on a local (or mapped) disk.
	/// </summary>
	public interface IRealFileInfo
	{
		string LocalPath { get; }
		bool Exists { get; }
	}
}
