using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex
{
	/// <summary>
	/// The program's licences: the keys the user (or the installer) registered that the licence
	/// check accepted. Without an accepted key the program is the demo of its edition.
	/// </summary>
	public class TormeraLicenseManager : LicensesManager, ILicenseManager
	{
		private readonly List<LicenseInfo> licenses = new List<LicenseInfo>();
		private readonly List<ITelveToLicenseManagerListener> listeners = new List<ITelveToLicenseManagerListener>();
		private const ushort ProductVersion = 2018;

		public TormeraLicenseManager()
		{
			TormeraLicenseValidator.Initialize();
		}

		public static TormeraLicenseManager Initialize()
		{
			TormeraLicenseManager manager = Instance as TormeraLicenseManager;
			if (manager == null)
			{
				manager = new TormeraLicenseManager();
				Instance = manager;
			}
			if (!string.IsNullOrEmpty(TormeraSetupData.Instance.InstallerLicense))
			{
				manager.RegisterLicense(TormeraSetupData.Instance.InstallerLicense);
			}
			return manager;
		}

		public void addListener(ITelveToLicenseManagerListener listener)
		{
			lock (listeners)
			{
				if (listener != null && !listeners.Contains(listener))
					listeners.Add(listener);
			}
		}

		/// <summary>
		/// Registers a key when the licence check accepts it.
		/// </summary>
		public override void RegisterLicense(string license)
		{
			if (string.IsNullOrWhiteSpace(license))
				return;
			LicenseError error = LicenseValidator.Instance.checkLicense(license, ProductVersion);
			if (error != LicenseError.ValidLicense)
			{
				Logger.Instance().WriteLog(LogLevels.logWARN, "LicensesManager: licence not registered (" + error + ")");
				return;
			}
			LicenseInfo info = LicenseValidator.Instance.extractLicenseInfo(license);
			lock (licenses)
			{
				if (!licenses.Any(l => l.licenseKey == info.licenseKey))
					licenses.Add(info);
			}
			onLicensesChanged();
		}

		public override void removeLicense(int serialNumberIndex)
		{
			lock (licenses)
			{
				if (serialNumberIndex < 0 || serialNumberIndex >= licenses.Count)
					return;
				licenses.RemoveAt(serialNumberIndex);
			}
			onLicensesChanged();
		}

		private void onLicensesChanged()
		{
			List<ITelveToLicenseManagerListener> copy;
			lock (listeners)
				copy = new List<ITelveToLicenseManagerListener>(listeners);
			foreach (var l in copy)
				l.onLicenseWasChanged(getActiveTormeraView());
		}

		public override List<Tuple<TormeraProductId, TormeraRegistrationType>> getLicensedProducts()
		{
			lock (licenses)
			{
				return licenses.Select(l => Tuple.Create(l.productId, l.regType)).ToList();
			}
		}

		public override List<LicenseDetailedInfo> getLicensesDetailedListSorted()
		{
			lock (licenses)
			{
				return licenses.Select(l => new LicenseDetailedInfo
				{
					productid = (int)l.productId,
					regtype = (int)l.regType,
					license = l.licenseKey,
					serial = (int)l.serialNumber,
					licensedversion = l.licensedVersion
				}).OrderByDescending(l => l.regtype).ThenBy(l => l.productid).ToList();
			}
		}

		public override List<LicenseData> getLicensesDisplayList()
		{
			lock (licenses)
			{
				return licenses.Select((l, i) => new LicenseData { LicenseId = i, DisplayString = l.productId + " " + l.regType }).ToList();
			}
		}

		public override void getLicensesInfo(out int count, out int maxRegType)
		{
			lock (licenses)
			{
				count = licenses.Count;
				maxRegType = licenses.Count == 0 ? 0 : licenses.Max(l => (int)l.regType);
			}
		}

		public override TormeraViewType getActiveTormeraView()
		{
			return TormeraView.Instance != null ? TormeraView.Instance.ActiveTormeraView : getPreferredTormeraView();
		}

		/// <summary>
		/// The edition of the best licence, else the installed edition, else Tormera One.
		/// </summary>
		public override TormeraViewType getPreferredTormeraView()
		{
			lock (licenses)
			{
				LicenseInfo best = licenses.OrderByDescending(l => (int)l.regType).FirstOrDefault();
				if (best != null && best.productId != TormeraProductId.Unknown)
					return TormeraProducts.getViewTypeForProduct(best.productId);
			}
			TormeraViewType installed = TormeraView.Instance != null ? TormeraView.Instance.InstalledTormeraView : TormeraViewType.Undefined;
			return installed != TormeraViewType.Undefined ? installed : TormeraViewType.TormeraOne;
		}

		public override void ChangeViewFromBuyNowDialog(int newView, bool restartApp)
		{
			TormeraViewType view = TormeraProducts.getViewType(newView);
			if (view == TormeraViewType.Undefined || TormeraView.Instance == null)
				return;
			TormeraView.Instance.InstalledTormeraView = view;
			BelsaTra.BaseServicesNet.Config.Instance.Set(IxroVexView.key_InstalledTormeraView, (int)view); // read by the next start
			List<ITelveToLicenseManagerListener> copy;
			lock (listeners)
				copy = new List<ITelveToLicenseManagerListener>(listeners);
			if (restartApp)
			{
				foreach (var l in copy)
					l.restartTormeraOnActiveViewChanged();
			}
		}

		public override bool IsDemoLicense()
		{
			lock (licenses)
			{
				return licenses.Count == 0 || licenses.All(l => l.regType == TormeraRegistrationType.Demo);
			}
		}

		public bool IsStandardLicense()
		{
			return bestLevel() == FeatLvl.Standard;
		}

		public bool IsGenericPlatinumLicense()
		{
			return bestLevel() >= FeatLvl.Platinum;
		}

		public override bool IsGenericPremiumLicense()
		{
			return bestLevel() >= FeatLvl.Premium;
		}

		public override bool IsLicenseContainingAbo()
		{
			lock (licenses)
			{
				return licenses.Any(l => l.isAbo);
			}
		}

		/// <summary>
		/// The buy-now button the licences allow: none when the button set is hidden, "close" (buy)
		/// for the demo, "upgrade" below the full licence.
		/// </summary>
		public EnumBuyNowButtonStateType AdjustBuyNowStateByLicense(EnumBuyNowButtonStateType currentState)
		{
			if (FeatureLimitations.Instance.getCurrentFeatureLimitation(EnumTormeraFeatures.FEATURE_BTNSET) == FeatureLimitationType.Invisible)
				return EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_NONE;
			if (IsDemoLicense())
				return EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_CLOSE;
			return bestLevel() >= FeatLvl.Premium ? EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_NONE : EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_UPGRADE;
		}

		/// <summary>
		/// 1 advertised, 2 enabled, anything else back to the licence matrix, for the start-up
		/// (FEATURE_AOS) and exit (FEATURE_AOE) buy-now dialogs.
		/// </summary>
		public void OverrideStartupAndExitFlags(int overrideValueForStartup, int overrideValueForExit)
		{
			FeatureLimitations.Instance.overrideFeatureLimitation(EnumTormeraFeatures.FEATURE_AOS, overrideFlag(overrideValueForStartup));
			FeatureLimitations.Instance.overrideFeatureLimitation(EnumTormeraFeatures.FEATURE_AOE, overrideFlag(overrideValueForExit));
		}

		private static FeatureLimitationType? overrideFlag(int value)
		{
			if (value == 1)
				return FeatureLimitationType.FeatLimAdvertised;
			if (value == 2)
				return FeatureLimitationType.FeatLimEnabled;
			return null;
		}

		/// <summary>
		/// The highest level any licence gives to the Buy-now group (the licence as a whole).
		/// </summary>
		private FeatLvl bestLevel()
		{
			return FeatureLimitations.Instance.getBestFeatureLevel(EnumTormeraFeatures.FEATURE_AOS, getLicensedProducts());
		}
	}
}
