using System;

namespace IxroVex
{
	/// <summary>
	/// A running autotagging of the music organizer, as its progress dialog sees it.
	/// </summary>
	public interface IMoAutotagger
	{
		int FilesTotal { get; }
		int FilesDone { get; }
		bool IsFinished { get; }
		event Action ProgressChanged;
		void Cancel();
	}
}
