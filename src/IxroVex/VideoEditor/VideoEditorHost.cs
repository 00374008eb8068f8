using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GlobalPlayer;
using ManagedInterfaces;
using MediaManager.Model;
using BelsaTra.Utils;

namespace IxroVex.VideoEditor
{
    /// <summary>
    /// Opens the video editor for a media file of the organizer and carries its result back:
    /// the editor is created with the file's skip fragments, previews through the given player,
    /// and after a save the output replaces the file (Overwrite) or is kept beside it (KeepBoth),
    /// while the file's fragments and subtitles are shifted to the new timeline.
    /// </summary>
    public class VideoEditorHost
    {
        private static log4net.ILog Logger => VideoEditorBusinessLogic.Logger;

        private readonly MediaFile mediaFile;
        private readonly string sourcePath;
        private VideoEditorBusinessLogic.Results saveMode = VideoEditorBusinessLogic.Results.KeepBoth;

        public VideoEditorHost(MediaFile mediaFile, IMediaPlayer previewPlayer = null)
            : this(mediaFile.Path, readFragments(mediaFile), previewPlayer)
        {
            this.mediaFile = mediaFile;
        }

        /// <summary>
        /// An editor for a file outside the organizer.
        /// </summary>
        public VideoEditorHost(string filePath, List<FragmentToSkip> fragmentsToSkip, IMediaPlayer previewPlayer = null)
        {
            sourcePath = filePath;
            BusinessLogic = new VideoEditorBusinessLogic(filePath, fragmentsToSkip);
            BusinessLogic.Saved += onSaved;

            if (previewPlayer != null)
            {
                previewPlayer.FilePath = filePath;
                BusinessLogic.SetPlayerCommands(
                    previewPlayer.Play,
                    previewPlayer.Pause,
                    previewPlayer.Stop,
                    () => previewPlayer.CurrentPosition,
                    position => previewPlayer.CurrentPosition = position);
            }
            else
            {
                // Without a preview the editor still needs its commands; the position stays where
                // the user put it.
                TimeSpan position = TimeSpan.Zero;
                BusinessLogic.SetPlayerCommands(null, null, null, () => position, p => position = p);
            }
        }

        public VideoEditorBusinessLogic BusinessLogic { get; private set; }

        public VideoEditorVm Vm => BusinessLogic.Vm;

        /// <summary>
        /// The file the result was written to; null until a save succeeded.
        /// </summary>
        public string ResultPath { get; private set; }

        /// <summary>
        /// The skip fragments of the result, on the new timeline.
        /// </summary>
        public List<FragmentToSkip> ResultFragments { get; private set; } = new List<FragmentToSkip>();

        private static List<FragmentToSkip> readFragments(MediaFile mediaFile)
        {
            try
            {
                var text = mediaFile.Video.VideoIntervals;
                return string.IsNullOrEmpty(text) ? new List<FragmentToSkip>() : XmlSerializerHelper.DeserializeFromText<List<FragmentToSkip>>(text);
            }
            catch (Exception ex)
            {
                Logger.Warn("skip fragments of '" + mediaFile.Path + "' not read: " + ex.Message);
                return new List<FragmentToSkip>();
            }
        }

        /// <summary>
        /// Reads size, frame rate and length of the video (ffprobe) and sets up the editor.
        /// </summary>
        public Task InitializeAsync()
        {
            return BusinessLogic.InitializeAsync();
        }

        /// <summary>
        /// Saves the edit: Overwrite replaces the source file, KeepBoth writes "name (edited).ext"
        /// beside it. Returns whether a result was written. The editor is finished with the mode.
        /// </summary>
        public async Task<bool> SaveAsync(VideoEditorBusinessLogic.Results mode, IMoProgressItem progress = null)
        {
            if (mode != VideoEditorBusinessLogic.Results.Overwrite && mode != VideoEditorBusinessLogic.Results.KeepBoth)
            {
                Cancel();
                return false;
            }
            saveMode = mode;
            bool saved = await BusinessLogic.SaveAsync(progress);
            BusinessLogic.Finish(saved ? mode : VideoEditorBusinessLogic.Results.Cancel);
            return saved && ResultPath != null;
        }

        public void Cancel()
        {
            BusinessLogic.Stop();
            BusinessLogic.DeleteCurrentSession();
            BusinessLogic.Finish(VideoEditorBusinessLogic.Results.Cancel);
        }

        /// <summary>
        /// "movie.mp4" gives "movie (edited).mp4", then "movie (edited 2).mp4" ...
        /// </summary>
        public static string KeepBothPath(string sourcePath)
        {
            string folder = Path.GetDirectoryName(sourcePath) ?? string.Empty;
            string name = Path.GetFileNameWithoutExtension(sourcePath);
            string ext = Path.GetExtension(sourcePath);
            string path = Path.Combine(folder, name + " (edited)" + ext);
            for (int i = 2; File.Exists(path); i++)
                path = Path.Combine(folder, name + " (edited " + i + ")" + ext);
            return path;
        }

        /// <summary>
        /// Runs while the output is still in the session folder (it is deleted afterwards).
        /// </summary>
        private void onSaved(object sender, EventArgs e)
        {
            string target = saveMode == VideoEditorBusinessLogic.Results.Overwrite ? sourcePath : KeepBothPath(sourcePath);
            File.Copy(BusinessLogic.OutputPath, target, true);
            ResultPath = target;

            ResultFragments = BusinessLogic.CutVideoIntervals()
                .Select(i => new FragmentToSkip { startTime = i.Start, endTime = i.End, title = i.Title })
                .ToList();
            Logger.Info($"Edited video saved to '{target}', {ResultFragments.Count} skip fragments kept");

            if (mediaFile != null && saveMode == VideoEditorBusinessLogic.Results.Overwrite)
            {
                mediaFile.Video.VideoIntervals = XmlSerializerHelper.SerializeAsText(ResultFragments);
                cutSubtitles();
            }
        }

        /// <summary>
        /// Subtitles follow the cut, so they stay in time with the new video. (A method of its
        /// own: the subtitle manager needs WPF, the rest of the save does not.)
        /// </summary>
        private void cutSubtitles()
        {
            var subtitles = SubtitleSearchVm.GetAllSubtitles(mediaFile);
            foreach (var subtitle in subtitles.Where(s => s.SubtitleType != SubtitleFile.SubtitleTypes.EmbeddedNotDecoded))
            {
                if (string.IsNullOrEmpty(subtitle.Text) && File.Exists(subtitle.FilePath))
                    subtitle.Text = File.ReadAllText(subtitle.FilePath);
                BusinessLogic.CutSubtitle(subtitle);
            }
            mediaFile.Video.Subtitles = XmlSerializerHelper.SerializeAsText(subtitles);
        }
    }
}
