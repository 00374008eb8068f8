namespace MediaManager.TabMusic
{
	/// <summary>
	/// The views of the organizer's music tab: the overview (tabular back view), the rich list,
	/// the column table and the news of the selected artist.
	/// </summary>
	public enum ViewDisplayTypes
	{
		TABULAR_BACKVIEW,
		RICHLIST,
		COLUMN_TABLE,
		NEWS
	}
}
