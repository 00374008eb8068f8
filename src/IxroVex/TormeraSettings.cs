using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// What a component is told at initializeComponent: the settings and whether the program was
	/// started with Windows.
	/// </summary>
	public class TormeraSettings : ITormeraSettings
	{
		private readonly ITormeraConfig config;

		public TormeraSettings(ITormeraConfig config, bool isWindowsStartup)
		{
			this.config = config;
			IsWindowsStartup = isWindowsStartup;
		}

		public ITormeraConfig getTormeraConfig() { return config; }

		public bool IsWindowsStartup { get; private set; }
	}
}
