/*
 * Abstract layer over EncodingProfilesDataModel that keeps the configured audio, audio HQ and
 * video profile names in ManagedConfig usable. Subclasses decide whether a name is valid and
 * whether it may be selected; here both checks are called with dialogs turned off.
 * checkIfCurrentProfilesAreValid replaces invalid names with their fallbacks.
 * checkCurrentProfilesUnderCurrentLicense parks a disallowed name in the matching Desired slot and
 * restores it once the check allows it again.
 */
using BelsaTra.Utils;

namespace IxroVex
{
	public abstract class EncodingProfilesBusinessLogic : EncodingProfilesDataModel
	{
		// Abstract methods
		abstract protected bool isProfileValid(string profileName, bool isAudio, bool showDialogs);
		/// <summary>
		/// Used only by the license check below, with showDialogs false.
		/// </summary>
		abstract protected bool canSelectProfile(string profileName, bool isAudio, bool showDialogs);

		// Public methods
		public void checkIfCurrentProfilesAreValid()
		{
			// The three slots are checked independently. A fallback is assigned without being
			// validated itself.
			if (!isProfileValid(ManagedConfig.EncodingProfilesConfig.Instance.AudioProfile, true, false))
			{
				Logger.Instance().WriteLog(LogLevels.DEBUG, "VerifyCurrentProfiles audio profile '" + ManagedConfig.EncodingProfilesConfig.Instance.AudioProfile + "' is NOT valid, reset to fallback '" + ManagedConfig.EncodingProfilesConfig.Instance.FallbackAudioProfile + "'");
				ManagedConfig.EncodingProfilesConfig.Instance.AudioProfile = ManagedConfig.EncodingProfilesConfig.Instance.FallbackAudioProfile;
			}

			if (!isProfileValid(ManagedConfig.EncodingProfilesConfig.Instance.AudioHqProfile, true, false))
			{
				Logger.Instance().WriteLog(LogLevels.DEBUG, "VerifyCurrentProfiles audio HQ profile '" + ManagedConfig.EncodingProfilesConfig.Instance.AudioHqProfile + "' is NOT valid, reset to fallback '" + ManagedConfig.EncodingProfilesConfig.Instance.FallbackAudioHqProfile + "'");
				ManagedConfig.EncodingProfilesConfig.Instance.AudioHqProfile = ManagedConfig.EncodingProfilesConfig.Instance.FallbackAudioHqProfile;
			}

			if (!isProfileValid(ManagedConfig.EncodingProfilesConfig.Instance.VideoProfile, false, false))
			{
				Logger.Instance().WriteLog(LogLevels.DEBUG, "VerifyCurrentProfiles video profile '" + ManagedConfig.EncodingProfilesConfig.Instance.VideoProfile + "' is NOT valid, reset to fallback '" + ManagedConfig.EncodingProfilesConfig.Instance.FallbackVideoProfile + "'");
				ManagedConfig.EncodingProfilesConfig.Instance.VideoProfile = ManagedConfig.EncodingProfilesConfig.Instance.FallbackVideoProfile;
			}
		}

		/// <summary>
		/// Example: the audio profile "X" is not allowed, so Desired becomes "X" and Audio becomes
		/// the fallback. After a later license change allows "X", Audio becomes "X" again and
		/// Desired is cleared. While Desired is non-empty, the current profile is not checked
		/// again, because of the else-if.
		/// </summary>
		public void checkCurrentProfilesUnderCurrentLicense()
		{
			// A pending desired name takes priority; if it is still not allowed, nothing changes
			// on this call.
			if (!string.IsNullOrEmpty(ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedAudioProfile))
			{
				if (this.canSelectProfile(ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedAudioProfile, true, false))
				{
					Logger.Instance().WriteLog(LogLevels.DEBUG, "LicenseChanged: reinstate desired audio profile '" + ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedAudioProfile + "'");
					ManagedConfig.EncodingProfilesConfig.Instance.AudioProfile = ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedAudioProfile;
					// Clearing the slot lets later calls go back to checking the current profile.
					ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedAudioProfile = string.Empty;
				}
			}
			else if (!this.canSelectProfile(ManagedConfig.EncodingProfilesConfig.Instance.AudioProfile, true, false))
			{
				Logger.Instance().WriteLog(LogLevels.DEBUG, "LicenseChanged: current audio profile '" + ManagedConfig.EncodingProfilesConfig.Instance.AudioProfile + "' is not allowed under current license, reset to fallback '" + ManagedConfig.EncodingProfilesConfig.Instance.FallbackAudioProfile + "'");
				// Saves the current name before overwriting it; reversing these two lines would
				// park the fallback instead.
				ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedAudioProfile = ManagedConfig.EncodingProfilesConfig.Instance.AudioProfile;
				ManagedConfig.EncodingProfilesConfig.Instance.AudioProfile = ManagedConfig.EncodingProfilesConfig.Instance.FallbackAudioProfile;
			}

			if (!string.IsNullOrEmpty(ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedAudioHqProfile))
			{
				if (this.canSelectProfile(ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedAudioHqProfile, true, false))
				{
					Logger.Instance().WriteLog(LogLevels.DEBUG, "LicenseChanged: reinstate desired audio HQ profile '" + ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedAudioHqProfile + "'");
					ManagedConfig.EncodingProfilesConfig.Instance.AudioHqProfile = ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedAudioHqProfile;
					ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedAudioHqProfile = string.Empty;
				}
			}
			else if (!this.canSelectProfile(ManagedConfig.EncodingProfilesConfig.Instance.AudioHqProfile, true, false))
			{
				Logger.Instance().WriteLog(LogLevels.DEBUG, "LicenseChanged: current audio HQ profile '" + ManagedConfig.EncodingProfilesConfig.Instance.AudioHqProfile + "' is not allowed under current license, reset to fallback '" + ManagedConfig.EncodingProfilesConfig.Instance.FallbackAudioHqProfile + "'");
				// Same park-and-replace order as for standard audio.
				ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedAudioHqProfile = ManagedConfig.EncodingProfilesConfig.Instance.AudioHqProfile;
				ManagedConfig.EncodingProfilesConfig.Instance.AudioHqProfile = ManagedConfig.EncodingProfilesConfig.Instance.FallbackAudioHqProfile;
			}

			if (!string.IsNullOrEmpty(ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedVideoProfile))
			{
				// Video profiles are checked with isAudio false.
				if (this.canSelectProfile(ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedVideoProfile, false, false))
				{
					Logger.Instance().WriteLog(LogLevels.DEBUG, "LicenseChanged: reinstate desired video profile '" + ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedVideoProfile + "'");
					ManagedConfig.EncodingProfilesConfig.Instance.VideoProfile = ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedVideoProfile;
					ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedVideoProfile = string.Empty;
				}
			}
			else if (!this.canSelectProfile(ManagedConfig.EncodingProfilesConfig.Instance.VideoProfile, false, false))
			{
				Logger.Instance().WriteLog(LogLevels.DEBUG, "LicenseChanged: current video profile '" + ManagedConfig.EncodingProfilesConfig.Instance.VideoProfile + "' is not allowed under current license, reset to fallback '" + ManagedConfig.EncodingProfilesConfig.Instance.FallbackVideoProfile + "'");
				// Same park-and-replace order as for audio.
				ManagedConfig.EncodingProfilesConfig.Instance.DesiredLicensedVideoProfile = ManagedConfig.EncodingProfilesConfig.Instance.VideoProfile;
				ManagedConfig.EncodingProfilesConfig.Instance.VideoProfile = ManagedConfig.EncodingProfilesConfig.Instance.FallbackVideoProfile;
			}
		}
	}
}
