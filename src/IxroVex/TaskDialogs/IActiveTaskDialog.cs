namespace IxroVex.TaskDialogs
{
	/// <summary>
	/// The dialog that is shown, as the callback may change it while it is open.
	/// </summary>
	public interface IActiveTaskDialog
	{
		void SetWindowTitle(string title);
		void SetMainInstruction(string mainInstruction);
		void SetContent(string content);
		void SetProgressBarPosition(int position);
		void SetProgressBarState(ProgressBarState state);
		void EnableButton(int buttonIndex, bool enable);
		void ClickButton(int buttonIndex);
	}
}
