/*
 * Static hooks that let other code open the options dialog or react to plugin changes once the
 * application has registered its handlers.
 */
using System;
using System.Timers;

namespace IxroVex
{
	public class TormeraOptionsDialogHelper
	{
		private static Action<EOptionsPages, bool> dialogOpener;
		public static void setOptionsDialogOpener(Action<EOptionsPages, bool> action)
		{
			dialogOpener = action;
		}

		/// <summary>
		/// Does nothing until an opener is registered. It always passes true as the second
		/// argument.
		/// </summary>
		public static void openOptionsDialog(EOptionsPages page)
		{
			if (dialogOpener != null)
				dialogOpener(page, true);
		}

		/// <summary>
		/// Public delegate fields that are null until assigned, so callers must check before
		/// invoking them.
		/// </summary>
		public static Action NotifyOptionsDialog_PluginsImported;
		public static Action<System.Windows.Window> OpenSearchPluginsOptionsDialog;
	}
}
