using ManagedConfig;
using ManagedInterfaces;
using BelsaTra.BaseServicesNet;

namespace IxroVex
{
	/// <summary>
	/// The edition view of this program: the edition is the one the licences ask for, else the one
	/// the installer set up, else Tormera One. Every tab the edition has is shown unless the
	/// visible-tabs settings hide it.
	/// </summary>
	public class IxroVexView : TormeraView
	{
		/// <summary>
		/// Setting that keeps the edition the installer set up (TormeraViewType value).
		/// </summary>
		public const string key_InstalledTormeraView = "MACHINE.Common.InstalledTormeraView";

		/// <summary>
		/// The view exists before its edition is chosen, so the installer hand-over can set the
		/// installed edition on it; <see cref="selectEdition"/> then chooses the edition once.
		/// </summary>
		public IxroVexView()
		{
			STASH_SKIN_DISPLAY_NAME = "Stash";
			Instance = this;
		}

		public IxroVexView(TormeraViewType viewType) : this()
		{
			selectEdition(viewType);
		}

		private bool editionSelected;

		/// <summary>
		/// Chooses the edition (only the first call counts); Undefined means Tormera One.
		/// </summary>
		public void selectEdition(TormeraViewType viewType)
		{
			if (editionSelected)
				return;
			editionSelected = true;
			initCurrentView(viewType == TormeraViewType.Undefined ? TormeraViewType.TormeraOne : viewType);
		}

		/// <summary>
		/// Keeps the installed edition in the settings when the installer just set it, or reads it
		/// from there.
		/// </summary>
		public void persistInstalledView()
		{
			Config.Instance.Register(key_InstalledTormeraView, (int)TormeraViewType.Undefined);
			if (InstalledTormeraView != TormeraViewType.Undefined)
			{
				Config.Instance.Set(key_InstalledTormeraView, (int)InstalledTormeraView);
			}
			else
			{
				InstalledTormeraView = TormeraProducts.getViewType(Config.Instance.GetInt(key_InstalledTormeraView));
			}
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
