// Stand-in for the licence server (the maker's licence activation/validation service).
// It ALWAYS refuses: no key is ever accepted, so the program runs as its unregistered edition
// and every licence, trial and buy-now check stays in force.
using System;

namespace LicenseServer
{
	/// <summary>
	/// The answer of the licence server for one key.
	/// </summary>
	public class LicenseCheckResult
	{
		public bool IsValid { get; set; }
		public string Reason { get; set; } = string.Empty;
	}

	/// <summary>
	/// Licence server stand-in: every request is refused.
	/// </summary>
	public static class LicenseServerStandIn
	{
		public static LicenseCheckResult CheckLicense(string licenseKey, string productVersion)
		{
			string reason = string.IsNullOrWhiteSpace(licenseKey) ? "empty key" : "licence not known to the server";
			return new LicenseCheckResult { IsValid = false, Reason = reason };
		}
	}
}
