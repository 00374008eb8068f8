using System;
using ManagedInterfaces;
using LicenseServer;
using BelsaTra.Utils;

namespace IxroVex
{
	/// <summary>
	/// Checks licence keys with the licence server. A key counts only when the server accepts it;
	/// nothing is decoded from a key that was not accepted.
	/// </summary>
	public class TormeraLicenseValidator : LicenseValidator
	{
		public static void Initialize()
		{
			if (!(Instance is TormeraLicenseValidator))
				Instance = new TormeraLicenseValidator();
		}

		public override LicenseError checkLicense(string licenseKey, ushort productVersion)
		{
			if (string.IsNullOrWhiteSpace(licenseKey))
				return LicenseError.InvalidLicense;
			LicenseCheckResult result = LicenseServerStandIn.CheckLicense(licenseKey.Trim(), productVersion.ToString());
			Logger.Instance().WriteLog(LogLevels.logINFO, "LicenseValidator: licence check " + (result.IsValid ? "accepted" : "refused: " + result.Reason));
			return result.IsValid ? LicenseError.ValidLicense : LicenseError.InvalidLicense;
		}

		/// <summary>
		/// The key as given; product and registration stay unknown/demo unless the server accepts it.
		/// </summary>
		public override LicenseInfo extractLicenseInfo(string licenseKey)
		{
			LicenseInfo info = new LicenseInfo();
			info.licenseKey = licenseKey ?? string.Empty;
			info.regType = TormeraRegistrationType.Demo;
			info.productId = TormeraProductId.Unknown;
			return info;
		}

		public override string getProductNameForLicense(string licenseKey)
		{
			return TormeraInfo.Instance.AppName4GUI;
		}

		public override string getProductVersionForLicense(string licenseKey)
		{
			return TormeraInfo.Instance.AppVersion;
		}
	}
}
