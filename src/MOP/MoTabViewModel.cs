namespace MOP
{
	/// <summary>
	/// Constants of the organizer tab: the text that, typed into the dashboard search, offers the
	/// organizer action, and the name that action is listed under.
	/// </summary>
	public static class MoTabViewModel
	{
		public const string ActionSearch = "mo";
		public const string ActionName = "Music Organizer";
	}
}
