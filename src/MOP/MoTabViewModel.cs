namespace MOP
{
	/// <summary>
	/// Constants of the organizer tab for the dashboard search: typing ActionSearch there offers
	/// the action that opens the organizer, listed under ActionName.
	/// </summary>
	public static class MoTabViewModel
	{
		public const string ActionSearch = "mo";

		public static string ActionName
		{
			get { return BelsaTra.Utils.GUIUtils.GetStringResource("MoTab_ActionName", "Music Organizer"); }
		}
	}
}
