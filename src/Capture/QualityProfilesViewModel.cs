/*
 * Wraps a list of recording quality profiles for one media kind, audio or video, and answers
 * lookups by id or index. On construction and on each UpdateCurrentEncodingModeSettings call, it
 * decides whether a single conversion profile applies. It asks AbstractProfileGenerator for the
 * selected profile only when every profile is lossy or every one is lossless. It shows that
 * profile's name when the profile does more than keep the original. Lookups by id fall back to the
 * profile marked default.
 */
using ManagedInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using EncodingProfiles;
using IxroVex;

namespace Capture
{
    public class QualityProfilesViewModel : BindableObject
    {
        #region Properties
        private bool isAudio;
        private bool showOnlyOneConvertProfile;
        public bool ShowOnlyOneConvertProfile
        {
            get => showOnlyOneConvertProfile;
            set => SetAndNotify(ref showOnlyOneConvertProfile, value, nameof(ShowOnlyOneConvertProfile));
        }

        public string CustomProfileInfo
        {
            get => customProfileInfo;
            set => SetAndNotify(ref customProfileInfo, value, nameof(CustomProfileInfo));
        }

        public List<RecordingQualityProfile> QualityProfiles { get; private set; } = new List<RecordingQualityProfile>();

        #endregion

        #region INIT
        private string customProfileInfo = string.Empty;
        public QualityProfilesViewModel(List<RecordingQualityProfile> qualityProfiles, bool isAudio)
        {
            this.isAudio = isAudio;
            // A null list becomes empty, so the All and FirstOrDefault calls never run on null.
            QualityProfiles = qualityProfiles ?? new List<RecordingQualityProfile>();
            UpdateCurrentEncodingModeSettings();
        }
        #endregion

        #region Handling
        public void UpdateCurrentEncodingModeSettings()
        {
            bool showConvertSetting = false;
            var hasEncodableModes = QualityProfiles.All(p => !p.IsLossless);
            // On an empty list both All calls return true, and since hasEncodableModes is passed
            // on, the lossy selection is used. With one lossy and one lossless profile both are
            // false, so no conversion profile is shown.
            var hasLosslessModes = QualityProfiles.All(p => p.IsLossless);

            //check if all modes are either encodable or lossless
            if (hasEncodableModes || hasLosslessModes)
            {
                var selectedConvertProfile = AbstractProfileGenerator.GetSelectedProfileByQualityType(isAudio, hasEncodableModes);
                if (selectedConvertProfile != null && (!selectedConvertProfile.EncodingProfileSettings.IsKeepOriginal))
                {
                    CustomProfileInfo = selectedConvertProfile.FriendlyName;
                    showConvertSetting = true;
                }
            }

            // Clearing here drops a name left from an earlier call when this call shows no
            // conversion profile.
            CustomProfileInfo = showConvertSetting ? CustomProfileInfo : string.Empty;
            ShowOnlyOneConvertProfile = showConvertSetting;
        }

        public RecordingQualityProfile GetProfile(string profileId)
        {
            if (!string.IsNullOrEmpty(profileId))
            {
                var profile = GetProfileById(profileId);
                if (profile != null)
                {
                    return profile;
                }
            }

            // A null or empty id, or one with no match, gives the first profile marked default, or
            // null when none is.
            return GetDefaultProfile();
        }

        public RecordingQualityProfile GetProfile(int profileIndex)
        {
            // Out-of-range indexes, negative ones included, give null.
            return QualityProfiles.ElementAtOrDefault(profileIndex);
        }

        public int GetProfileArrayIndex(string profileId)
        {
            // Returns -1 when no profile has the id, and matching is exact and case-sensitive.
            return QualityProfiles.FindIndex(p => p.Id.Equals(profileId));
        }

        public string GetRecordingQualityProfileTitle(RecordingQualityProfile recordingQualityProfile)
        {
            return recordingQualityProfile.Title;
        }

        public string GetRecordingQualityProfileDescription(Profile profile)
        {
            if (profile != null)
            {
                string frequency;
                // Lossy profiles are described by bit rate and lossless ones by sample rate,
                // followed by a space and the container format.
                if (!profile.EncodingProfileSettings.IsLossless)
                {
                    frequency = profile.EncodingProfileSettings.EncodingProfileBitRate.ToString();
                }
                else
                {
                    frequency = profile.EncodingProfileSettings.EncodingProfileSampleRate.ToString();
                }

                var format = profile.EncodingProfileSettings.EncodingProfileContainerFormat;

                return $"{frequency} {format}";
            }
            else
            {
                return "None";
            }
        }
        #endregion

        #region Helpers
        public RecordingQualityProfile GetProfileById(string profileId)
        {
            return QualityProfiles.FirstOrDefault(p => p.Id.Equals(profileId));
        }

        public RecordingQualityProfile GetDefaultProfile()
        {
            return QualityProfiles.FirstOrDefault(p => p.IsDefault);
        }
        #endregion

    }
}
