using System;
using System.Collections.Generic;
using System.Windows;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex
{
	/// <summary>
	/// Decides whether a feature may be used, from FeatureLimitations and the licences the licence
	/// manager holds: enabled features are allowed, limited ones until their demo limit is used
	/// up, all others are refused (with the buy-now dialog when asked for).
	/// </summary>
	public class TormeraFeaturesValidator : IFeaturesValidator
	{
		private readonly TormeraLicenseManager licenseManager;

		/// <summary>
		/// Shows the buy-now dialog for a refused or used-up feature (set by the start; tests may
		/// replace it). Null shows nothing.
		/// </summary>
		public static Action<EnumTormeraFeatures, Window> ShowLicenseDialogAction = (feature, owner) =>
		{
			Dialog_API.DialogAPI.Instance.ShowBuyNowDialog(feature);
		};

		public TormeraFeaturesValidator(TormeraLicenseManager licenseManager)
		{
			this.licenseManager = licenseManager;
		}

		private FeatureLimitationType limitation(EnumTormeraFeatures feature)
		{
			return FeatureRules.Limitation(feature);
		}

		private void showLicenseDialog(EnumTormeraFeatures feature, Window owner)
		{
			try
			{
				ShowLicenseDialogAction?.Invoke(feature, owner);
			}
			catch (Exception ex)
			{
				Logger.Instance().WriteLog(LogLevels.logERROR, "FeaturesValidator: licence dialog failed: " + ex.Message);
			}
		}

		public bool isFeatureAllowed(EnumTormeraFeatures feature, bool showLicenseDlg)
		{
			return isFeatureAllowed(feature, showLicenseDlg, null);
		}

		public bool isFeatureAllowed(EnumTormeraFeatures feature, bool showLicenseDlg, Window owner)
		{
			FeatureLimitationType lim = limitation(feature);
			bool allowed = FeatureRules.IsAllowed(feature);
			if (!allowed && showLicenseDlg && lim != FeatureLimitationType.Invisible)
			{
				showLicenseDialog(feature, owner);
			}
			return allowed;
		}

		public bool isFeatureVisible(EnumTormeraFeatures feature)
		{
			return FeatureRules.IsVisible(feature);
		}

		public bool isFeatureLimited(EnumTormeraFeatures feature)
		{
			return FeatureRules.IsLimited(feature);
		}

		public void incrementDemoCounter(EnumTormeraFeatures feature, int value, bool showLicenseDlg)
		{
			if (FeatureRules.IncrementDemoCounter(feature, value) && showLicenseDlg)
			{
				onLimitExceeded(feature);
			}
		}

		/// <summary>
		/// Seconds a time-limited feature may run; 0 means no limit.
		/// </summary>
		public int getFeatureTimeLimit(EnumTormeraFeatures feature, bool silent)
		{
			return FeatureRules.TimeLimit(feature);
		}

		public void showFeatureTimeLimit(List<EnumTormeraFeatures> featuresList)
		{
			if (featuresList == null || featuresList.Count == 0)
				return;
			EnumTormeraFeatures feature = FeatureLimitations.Instance.getMaxFeatureFromVector(featuresList);
			if (getFeatureTimeLimit(feature, true) > 0)
				showLicenseDialog(feature, null);
		}

		/// <summary>
		/// Bytes a size-limited feature may produce; 0 means no limit.
		/// </summary>
		public int getFeatureSizeLimit(EnumTormeraFeatures feature, bool silent)
		{
			return FeatureRules.SizeLimit(feature);
		}

		public void onLimitExceeded(EnumTormeraFeatures feature)
		{
			Logger.Instance().WriteLog(LogLevels.logINFO, "FeaturesValidator: demo limit reached for " + feature);
			showLicenseDialog(feature, null);
		}

		public void onLimitedMedia(List<EnumTormeraFeatures> featuresList)
		{
			if (featuresList == null || featuresList.Count == 0)
				return;
			showLicenseDialog(FeatureLimitations.Instance.getMaxFeatureFromVector(featuresList), null);
		}

		public bool IsGenericPlatinumLicense()
		{
			return licenseManager.IsGenericPlatinumLicense();
		}

		public bool IsStandard()
		{
			return licenseManager.IsStandardLicense();
		}

		public bool IsGenericPremiumLicense()
		{
			return licenseManager.IsGenericPremiumLicense();
		}
	}
}
