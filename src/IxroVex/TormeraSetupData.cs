namespace IxroVex
{
	/// <summary>
	/// What the installer handed over to this start (see Installer).
	/// </summary>
	public class TormeraSetupData
	{
		public static TormeraSetupData Instance { get; } = new TormeraSetupData();

		private TormeraSetupData()
		{
		}

		/// <summary>
		/// A licence key the installer was given; it is registered like one the user enters, so
		/// it only counts when the licence check accepts it.
		/// </summary>
		public string InstallerLicense { get; set; }
	}
}
