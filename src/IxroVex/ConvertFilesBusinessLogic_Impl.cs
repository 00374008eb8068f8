namespace IxroVex
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using EncodingProfiles;
    using MediaManager.Model;
    using PostProcessing;
    using SolneTor;

    /// <summary>
    /// The program's file conversion: each file is queued in the post-processing queue with a job
    /// that converts it into the selected profile (video files into the video profile, others
    /// into the audio profile); the result is taken into the media organizer like a recording.
    /// Creating it makes it ConvertFilesBusinessLogic.Instance.
    /// </summary>
    public class ConvertFilesBusinessLogic_Impl : ConvertFilesBusinessLogic
    {
        private static readonly HashSet<string> videoExtensions = new HashSet<string>
        {
            ".mp4", ".m4v", ".mkv", ".avi", ".mov", ".wmv", ".flv", ".mpg", ".mpeg", ".webm", ".ts", ".3gp"
        };

        private readonly IPostProcessing postProcessing;

        public ConvertFilesBusinessLogic_Impl(IPostProcessing postProcessing)
        {
            this.postProcessing = postProcessing;
            Instance = this;
        }

        public override bool addFilesForConvertOrReconvert(IEnumerable<MediaFile> files)
        {
            if (files == null)
                return false;
            return addFilesForConvert(files.Select(f => f.Path).Where(p => !string.IsNullOrEmpty(p)).ToList());
        }

        /// <summary>
        /// Returns whether at least one file was queued; missing files are skipped.
        /// </summary>
        public override bool addFilesForConvert(IEnumerable<string> files)
        {
            if (files == null || postProcessing == null || EncodingProfilesDataModel.Instance == null)
                return false;

            bool anyQueued = false;
            foreach (var path in files.Where(File.Exists))
            {
                bool isVideo = videoExtensions.Contains(Path.GetExtension(path).ToLowerInvariant());
                Profile profile = isVideo ? EncodingProfilesDataModel.Instance.Video.SelectedProfile
                                          : EncodingProfilesDataModel.Instance.Audio.SelectedProfile;
                if (profile == null)
                    continue;

                var itemData = new TormeraItemData(SourceType.Converter)
                {
                    originalFilePath = path,
                    currentFilePath = path,
                    DescriptionInPPQ = Path.GetFileName(path),
                };
                string encoder = isVideo ? EncodingProfilesDataModel.Instance.GetVideoEncoder(profile) : null;
                postProcessing.AddTormeraItem(itemData, new ConvertJob(path, profile, encoder), new ManagedSolneTortate());
                anyQueued = true;
            }
            return anyQueued;
        }
    }
}
