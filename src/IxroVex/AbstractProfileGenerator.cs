/*
 * Maps an abstract quality name such as "LOSSY_128" to a concrete encoding profile, for cases
 * where the selected profile is a keep-original one. GetConvertedAbstractProfile picks the value
 * table for the selected profile's container format and reads a number for the quality name. It
 * then searches read-only profiles of the same container and lossless flag for one whose sample
 * rate (lossless) or bit rate (lossy) equals that number. Whenever the quality name, container or
 * table key is missing, it returns the selected profile unchanged. GetEquivalentEncodingProfile
 * feeds it from the EncodingProfilesDataModel singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EncodingProfiles;
using BelsaTra.Utils;
using Capture;

namespace IxroVex
{
    public class AbstractProfileGenerator
    {
        /// <summary>
        /// Once abstractQuality is non-empty, selectedProfile must be non-null, because its
        /// settings are read without a check. Every fallback path returns selectedProfile. The
        /// search path is the exception: it returns its match or null, so a caller can get null
        /// even when selectedProfile was set.
        /// </summary>
        public static Profile GetConvertedAbstractProfile(string abstractQuality, List<EncodingProfiles.Profile> profiles, Profile selectedProfile)
        {
            string profilesListCount = profiles != null ? profiles.Count.ToString() : "NULL";
            string profileName = selectedProfile != null ? selectedProfile.Name : "NULL";
            Logger.Instance().WriteLog(LogLevels.DEBUG, "AbstractProfileGenerator : Parameters [ abstractQuality = " + abstractQuality + ", inputProfilesListCount = " + profilesListCount + ", selectedProfile =" + profileName + " ]");

            if (string.IsNullOrEmpty(abstractQuality))
            {
                Logger.Instance().WriteLog(LogLevels.DEBUG, "AbstractProfileGenerator : return 'selectedProfile' because abstractQuality == NULL");
                return selectedProfile;
            }

            // Only a keep-original selection is converted; an explicitly chosen concrete profile
            // is returned as it is.
            if (!selectedProfile.EncodingProfileSettings.IsKeepOriginal)
            {
                Logger.Instance().WriteLog(LogLevels.DEBUG, "AbstractProfileGenerator : return 'selectedProfile' because IsKeepOriginal == false");
                return selectedProfile;
            }

            bool isSelectedProfileLossless = selectedProfile.EncodingProfileSettings.IsLossless;
            Logger.Instance().WriteLog(LogLevels.DEBUG, "AbstractProfileGenerator : isSelectedProfileLossless = " + isSelectedProfileLossless);

            string containerFormat = selectedProfile.EncodingProfileSettings.EncodingProfileContainerFormat;
            // An empty container format goes straight to the final fallback, because no table can
            // be keyed by it.
            if (string.IsNullOrEmpty(containerFormat))
            {
				Logger.Instance().WriteLog(LogLevels.DEBUG, "AbstractProfileGenerator : containerFormat = NULL");
            }
            else
            {
				Logger.Instance().WriteLog(LogLevels.DEBUG, "AbstractProfileGenerator : containerFormat = " + containerFormat);

				Dictionary<string, int> generatedTable;
				// Example: container "CAF" with "LOSSY_96" gives 128 from tableCAF, and a lossy
				// selection then looks for a CAF profile with bit rate 128. Lookups use the
				// default comparer, so keys must match case exactly.
				if (abstractQualityTables.TryGetValue(containerFormat, out generatedTable))
				{
					int searchParameter = 0;
					if (generatedTable.TryGetValue(abstractQuality, out searchParameter))
					{
						List<Profile> profilesForSearch = GetFilteredProfilesForSearch(profiles, isSelectedProfileLossless, containerFormat);

						Profile resultProfile;
						// The same table number is a sample rate or a bit rate depending only on
						// the selected profile's lossless flag. For example, FLAC with
						// "LOSSLESS_96000_24" searches for sample rate 96000.
						if (isSelectedProfileLossless)
						{
							// search by sample rate
							resultProfile = profilesForSearch.FirstOrDefault(p => p.EncodingProfileSettings.EncodingProfileSampleRate == searchParameter);
						}
						else
						{
							// search by bit rate
							resultProfile = profilesForSearch.FirstOrDefault(p => p.EncodingProfileSettings.EncodingProfileBitRate == searchParameter);
						}

						string resultProfileName = resultProfile != null ? resultProfile.Name : "NULL";
						Logger.Instance().WriteLog(LogLevels.DEBUG, "AbstractProfileGenerator : resultProfileName = " + resultProfileName);

						// FirstOrDefault picks the first matching profile in list order, so
						// ordering in the profiles list decides between profiles with equal rates.
						return resultProfile;
					}
					else
					{
						Logger.Instance().WriteLog(LogLevels.DEBUG, "AbstractProfileGenerator : Cannot take the needed value from extracted 'table' by key = " + abstractQuality);
					}
				}
				else
				{
					Logger.Instance().WriteLog(LogLevels.DEBUG, "AbstractProfileGenerator : Cannot take the needed value from 'abstractQualityTables' by key = " + containerFormat);
				}
			}

			Logger.Instance().WriteLog(LogLevels.DEBUG, "AbstractProfileGenerator : Unexpected problem -> return 'selectedProfile'");
			return selectedProfile;
		}

		/// <summary>
		/// Excludes keep-original profiles, so the search can never return another abstract
		/// profile. The container comparison is ordinal and case-sensitive.
		/// </summary>
		private static List<Profile> GetFilteredProfilesForSearch(List<EncodingProfiles.Profile> profiles, bool isLossless, string containerFormat)
		{
			return profiles.Where(p => p.IsReadOnly == true && p.EncodingProfileSettings.IsLossless == isLossless && p.EncodingProfileSettings.IsKeepOriginal == false
				&& p.EncodingProfileSettings.EncodingProfileContainerFormat.Equals(containerFormat)).ToList();
		}

		/// <summary>
		/// isStandardQuality is the inverse of IsLossless, so a lossless audio recording starts
		/// from the AudioHq selection. Video ignores the flag.
		/// </summary>
		public static Profile GetEquivalentEncodingProfile(RecordingQualityProfile recordingQualityProfile, bool isAudio)
		{
			return GetConvertedAbstractProfile(recordingQualityProfile.AbstractQualityProfile, EncodingProfilesDataModel.Instance.GetAllProfiles(isAudio),
							GetSelectedProfileByQualityType(isAudio, !recordingQualityProfile.IsLossless));
		}

		/// <summary>
		/// Audio picks the HQ or standard selection. Video always uses the single video selection,
		/// whatever isStandardQuality is.
		/// </summary>
		public static EncodingProfiles.Profile GetSelectedProfileByQualityType(bool isAudio, bool isStandardQuality)
		{
			if (isAudio)
			{
				if (!isStandardQuality)
				{
					return EncodingProfilesDataModel.Instance.AudioHq.SelectedProfile;
				}
				else
				{
					return EncodingProfilesDataModel.Instance.Audio.SelectedProfile;
				}
			}
			else
			{
				return EncodingProfilesDataModel.Instance.Video.SelectedProfile;
			}
		}

		/// <summary>
		/// Runs all nine quality names against the standard audio selection and logs each result,
		/// or "No matches" when the conversion returns null.
		/// </summary>
		private void TestAbstractProfile(List<Profile> allProfiles)
		{
			foreach (string abstractProfile in abstractProfiles)
			{
				Profile resultProfile;
				resultProfile = GetConvertedAbstractProfile(abstractProfile, allProfiles, EncodingProfilesDataModel.Instance.Audio.SelectedProfile);

				string resultProfileName = resultProfile != null ? resultProfile.Name : "No matches";

				Logger.Instance().WriteLog(LogLevels.DEBUG, "PROFILES TEST : Group= \"" + EncodingProfilesDataModel.Instance.Audio.SelectedProfile.EncodingProfileSettings.EncodingProfileContainerFormat + "\" : Abstract profile= \"" + abstractProfile + "\" => Real profile= \"" + resultProfileName + "\"");
			}
		}

		public static void TestProfilesForNull(List<Profile> allProfiles)
		{
			foreach (string abstractProfile in abstractProfiles)
			{
				Dictionary<string, int> table = abstractQualityTables[abstractProfile];
			}
		}
		#region values tables

		/// <summary>
		/// Values here are sample rates. Even the lossy names map to 44100, so a lossless selection
		/// asked for a lossy quality looks for a 44100 Hz profile.
		/// </summary>
		private static Dictionary<string, int> tableLossless = new Dictionary<string, int>{
			{ "LOSSY_96", 44100 },
			{ "LOSSY_128", 44100 },
			{ "LOSSY_160", 44100 },
			{ "LOSSY_192", 44100 },
			{ "LOSSY_256", 44100 },
			{ "LOSSY_320", 44100 },
			{ "LOSSLESS_44100_16", 44100 },
			{ "LOSSLESS_96000_24", 96000 },
			{ "LOSSLESS_192000_24", 192000 }
		};

		/// <summary>
		/// Bit rates in kbps. The three lossless names map to rates above 320, so they only match
		/// profiles offering such rates.
		/// </summary>
		private static Dictionary<string, int> tableAAC = new Dictionary<string, int>{
			{ "LOSSY_96", 96 },
			{ "LOSSY_128", 128 },
			{ "LOSSY_160", 160 },
			{ "LOSSY_192", 192 },
			{ "LOSSY_256", 256 },
			{ "LOSSY_320", 320 },
			{ "LOSSLESS_44100_16", 384 },
			{ "LOSSLESS_96000_24", 448},
			{ "LOSSLESS_192000_24", 576}
		};
		/// <summary>
		/// Lossy names are shifted one tier up, for example LOSSY_96 gives 128, and both top tiers
		/// give 320. The lossless names give sample rates instead.
		/// </summary>
		private static Dictionary<string, int> tableCAF = new Dictionary<string, int>{
			{ "LOSSY_96", 128 },
			{ "LOSSY_128", 160 },
			{ "LOSSY_160", 192 },
			{ "LOSSY_192", 256 },
			{ "LOSSY_256", 320 },
			{ "LOSSY_320", 320 },  
			{ "LOSSLESS_44100_16", 44100 },
			{ "LOSSLESS_96000_24", 96000},
			{ "LOSSLESS_192000_24", 192000}
		};
		private static Dictionary<string, int> tableM4A = new Dictionary<string, int>{
			{ "LOSSY_96", 96 },
			{ "LOSSY_128", 128 },
			{ "LOSSY_160", 160 },
			{ "LOSSY_192", 192 },
			{ "LOSSY_256", 256 },
			{ "LOSSY_320", 320 },
			{ "LOSSLESS_44100_16", 384 },
			{ "LOSSLESS_96000_24", 448},
			{ "LOSSLESS_192000_24", 448}
		};
		/// <summary>
		/// Capped at 320: LOSSY_256, LOSSY_320 and every lossless name map to 320.
		/// </summary>
		private static Dictionary<string, int> tableMP3 = new Dictionary<string, int>{
			{ "LOSSY_96", 128 },
			{ "LOSSY_128", 160 },
			{ "LOSSY_160", 192 },
			{ "LOSSY_192", 256 },
			{ "LOSSY_256", 320 },
			{ "LOSSY_320", 320 },
			{ "LOSSLESS_44100_16", 320 },
			{ "LOSSLESS_96000_24", 320},
			{ "LOSSLESS_192000_24", 320}
		};
		private static Dictionary<string, int> tableOGG = new Dictionary<string, int>{
			{ "LOSSY_96", 96 },
			{ "LOSSY_128", 128 },
			{ "LOSSY_160", 160 },
			{ "LOSSY_192", 192 },
			{ "LOSSY_256", 256 },
			{ "LOSSY_320", 320 },
			{ "LOSSLESS_44100_16", 384 },
			{ "LOSSLESS_96000_24", 448},
			{ "LOSSLESS_192000_24", 448}
		};
		private static Dictionary<string, int> tableWMA = new Dictionary<string, int>{
			{ "LOSSY_96", 96 },
			{ "LOSSY_128", 128 },
			{ "LOSSY_160", 160 },
			{ "LOSSY_192", 192 },
			{ "LOSSY_256", 256 },
			{ "LOSSY_320", 320 },
			{ "LOSSLESS_44100_16", 320 },
			{ "LOSSLESS_96000_24", 320},
			{ "LOSSLESS_192000_24", 320}
		};
		private static Dictionary<string, int> tableWMAPro = new Dictionary<string, int>{
			{ "LOSSY_96", 96 },
			{ "LOSSY_128", 128 },
			{ "LOSSY_160", 160 },
			{ "LOSSY_192", 192 },
			{ "LOSSY_256", 256 },
			{ "LOSSY_320", 320 },
			{ "LOSSLESS_44100_16", 384 },
			{ "LOSSLESS_96000_24", 448},
			{ "LOSSLESS_192000_24", 448}
		};
	    #endregion

		/// <summary>
		/// Keyed by the exact EncodingProfileContainerFormat string. FLAC, AIFF, AU and WAV share
		/// one tableLossless instance, so editing it changes all four.
		/// </summary>
		private static Dictionary<string, Dictionary<string, int>> abstractQualityTables = new Dictionary<string, Dictionary<string, int>>
		{
			{ "FLAC", tableLossless },
			{ "AAC",  tableAAC },
			{ "AIFF", tableLossless },
			{ "AU",   tableLossless },
			{ "CAF",  tableCAF },
			{ "M4A",  tableM4A },
			{ "MP3",  tableMP3 },
			{ "OGG",  tableOGG },
			{ "WAV",  tableLossless },
			{ "WMA",  tableWMA },
			{ "WMA Pro", tableWMAPro }
		};

		/// <summary>
		/// The same nine keys that every value table defines; the test methods iterate over it.
		/// </summary>
		private static List<string> abstractProfiles = new List<string>
			{
				"LOSSY_96", "LOSSY_128", "LOSSY_160", "LOSSY_192", "LOSSY_256", "LOSSY_320", "LOSSLESS_44100_16", "LOSSLESS_96000_24", "LOSSLESS_192000_24"
			};
	}
}
