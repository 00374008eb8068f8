namespace IxroVex
{
	/// <summary>
	/// How the user left the main window (stored as AppGuiState).
	/// </summary>
	public enum EGuiState
	{
		Normal,
		Minimized,
		Maximized,
		FullScreen
	}
}
