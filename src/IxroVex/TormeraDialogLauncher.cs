using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// What the Dialog API calls to bring the program to the front (e.g. before showing one of its
	/// dialogs): activates the main window.
	/// </summary>
	public class TormeraDialogLauncher : IDialogLauncher
	{
		public int StartOrShowCount { get; private set; }

		public void Start_or_Show_Tormera()
		{
			StartOrShowCount++;
			MainWndCommands.Instance.Activate();
		}
	}
}
