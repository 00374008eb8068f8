namespace IxroVex
{
	/// <summary>
	/// Result of a WPF dialog shown through the GUI hooks.
	/// </summary>
	public enum WPFDialogResult
	{
		None,
		OK,
		Cancel,
		Yes,
		No
	}
}
