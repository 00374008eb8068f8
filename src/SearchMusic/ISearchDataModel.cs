namespace SearchMusic
{
	public interface ISearchDataModel
	{
		#region Public Methods

		/// <summary>
		/// Clears all data in SearchDataModel
		/// </summary>
		void clearSearchDataModel(bool alsoClearAlbums);

		/// <summary>
		/// Called when the selected tab has changed
		/// </summary>
		void onSelectedTabChanged();
		#endregion
	}
}
