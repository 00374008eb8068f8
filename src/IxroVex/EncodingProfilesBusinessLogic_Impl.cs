using System.Linq;
using EncodingProfiles;
using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// The program's encoding business logic: a profile is valid when it is one of the known
	/// profiles of its kind; it may be selected when the licence enables the codec of its format
	/// (keeping the original format needs no codec). Creating it makes it
	/// EncodingProfilesDataModel.Instance.
	/// </summary>
	public class EncodingProfilesBusinessLogic_Impl : EncodingProfilesBusinessLogic
	{
		public EncodingProfilesBusinessLogic_Impl()
		{
			Instance = this;
		}

		protected override bool isProfileValid(string profileName, bool isAudio, bool showDialogs)
		{
			return !string.IsNullOrEmpty(profileName) && GetAllProfiles(isAudio).Any(p => p.Name == profileName);
		}

		protected override bool canSelectProfile(string profileName, bool isAudio, bool showDialogs)
		{
			Profile profile = GetAllProfiles(isAudio).FirstOrDefault(p => p.Name == profileName);
			if (profile == null)
				return false;
			if (profile.EncodingProfileSettings.IsKeepOriginal)
				return true;

			// Without the licence manager nothing is known to be licensed.
			if (LicensesManager.Instance == null)
				return false;
			EnumTormeraFeatures feature = codecFeatureOf(profile);
			return isEnabled(FeatureLimitations.Instance.getCurrentFeatureLimitation(feature));
		}

		/// <summary>
		/// A codec is usable when the licence enables it, also with a time or size limit.
		/// </summary>
		private static bool isEnabled(FeatureLimitationType limitation)
		{
			switch (limitation)
			{
				case FeatureLimitationType.Enabled:
				case FeatureLimitationType.Limited:
				case FeatureLimitationType.Timelimit:
				case FeatureLimitationType.Sizelimit:
					return true;
				default:
					return false;
			}
		}

		private static EnumTormeraFeatures codecFeatureOf(Profile profile)
		{
			string format = profile.EncodingProfileSettings.EncodingProfileContainerFormat;
			if (!profile.IsAudio)
				return format == "WMV" ? EnumTormeraFeatures.Codec_WindowsMedia_Video : EnumTormeraFeatures.Codec_QuickTime_Video;
			switch (format)
			{
				case "MP3": return EnumTormeraFeatures.Codec_mp3;
				case "AAC":
				case "M4A": return EnumTormeraFeatures.Codec_AAC;
				case "OGG": return EnumTormeraFeatures.Codec_OGG;
				case "FLAC": return EnumTormeraFeatures.Codec_FLAC;
				case "WMA":
				case "WMA Pro": return EnumTormeraFeatures.Codec_WindowsMedia_Audio;
				default: return EnumTormeraFeatures.Codec_wav;
			}
		}
	}
}
