using System.Collections.Generic;
using System.Windows;
using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// State of the main window that code outside the window reads: current tab, available tabs,
	/// skin brightness, where the item display sits and the window rectangles, and whether a
	/// recording device is missing.
	/// </summary>
	public class MainWndStatus : BindableObject
	{
		public static MainWndStatus Instance { get; } = new MainWndStatus();

		public enum eItemDisplayPosition
		{
			Embedded,
			Tab,
			Detached,
			Hidden
		}

		private MainWndStatus()
		{
		}

		private TormeraTabViews currentTabSelection = TormeraTabViews.DASHBOARD;
		public TormeraTabViews CurrentTabSelection
		{
			get { return currentTabSelection; }
			set { SetAndNotify(ref currentTabSelection, value); }
		}

		private readonly List<ETabButtonsSelection> availableTabs = new List<ETabButtonsSelection>();

		public void addAvailableTab(ETabButtonsSelection tab)
		{
			lock (availableTabs)
			{
				if (!availableTabs.Contains(tab))
					availableTabs.Add(tab);
			}
		}

		public bool isTabAvailable(ETabButtonsSelection tab)
		{
			lock (availableTabs)
			{
				return availableTabs.Contains(tab);
			}
		}

		public List<ETabButtonsSelection> getAvailableTabs()
		{
			lock (availableTabs)
			{
				return new List<ETabButtonsSelection>(availableTabs);
			}
		}

		private bool isCurrentSkinLight;
		public bool IsCurrentSkinLight
		{
			get { return isCurrentSkinLight; }
			set { SetAndNotify(ref isCurrentSkinLight, value); }
		}

		private bool cannotRecordAnything;
		/// <summary>
		/// No recording device is there (the sound device went away).
		/// </summary>
		public bool CannotRecordAnything
		{
			get { return cannotRecordAnything; }
			set { SetAndNotify(ref cannotRecordAnything, value); }
		}

		private string unavailableDeviceName = string.Empty;
		public string UnavailableDeviceName
		{
			get { return unavailableDeviceName; }
			set { SetAndNotify(ref unavailableDeviceName, value); }
		}

		private bool captureSession_EncodingError;
		public bool CaptureSession_EncodingError
		{
			get { return captureSession_EncodingError; }
			set { SetAndNotify(ref captureSession_EncodingError, value); }
		}

		public eItemDisplayPosition ItemDisplayPosition { get; set; } = eItemDisplayPosition.Embedded;

		public double MaxHeightAvailableForEmbeddedItemDisplay { get; set; }

		/// <summary>
		/// The main window's rectangle in the normal layout (unzoomed).
		/// </summary>
		public Rect MainWndRect { get; set; } = new Rect(0, 0, 1280, 800);

		/// <summary>
		/// The main window's rectangle when it shows only the item display (unzoomed).
		/// </summary>
		public Rect MainWndItemDisplayOnlyRect { get; set; } = new Rect(0, 0, 800, 600);
	}
}
