using ManagedConfig;
using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// The edition view of this program: the edition is the one the installer set up or the
	/// licences ask for, else Tormera One. Every tab the edition has is shown unless the
	/// visible-tabs settings hide it.
	/// </summary>
	public class IxroVexView : TormeraView
	{
		public IxroVexView(TormeraViewType viewType)
		{
			STASH_SKIN_DISPLAY_NAME = "Stash";
			Instance = this;
			if (viewType == TormeraViewType.Undefined)
				viewType = TormeraViewType.TormeraOne;
			initCurrentView(viewType);
		}

		/// <summary>
		/// Creates the view for the installed edition (the Installer may have set it before).
		/// </summary>
		public static IxroVexView Create(TormeraViewType installedView)
		{
			TormeraViewType installed = installedView;
			if (installed == TormeraViewType.Undefined && Instance != null)
				installed = Instance.InstalledTormeraView;
			IxroVexView view = new IxroVexView(installed);
			view.InstalledTormeraView = installed;
			return view;
		}

		/// <summary>
		/// No start-up tool disables tabs in this program.
		/// </summary>
		protected override bool tabIsDisabledByStartupUtils(ETabButtonsSelection tab)
		{
			return false;
		}
	}
}
