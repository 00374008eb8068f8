/*
 * Runs the audio side of capture for its CaptureDataModel. The constructor links the sound-card
 * recording and the tagging session to the owner's engine. AddItem fills each new item's empty tag
 * fields from the current session tags before the base class stores it. The three session-tag
 * setters all keep one rule: tags are active only while they are enabled and non-empty. JoinItems
 * concatenates the items' files with ffmpeg, makes the first item stand for the result and removes
 * the others through the owner. Start, stop and cleanup go through the owner's opened-source info
 * and the base's session stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelsaTra.Utils;
using CaptureCore;
using ManagedInterfaces;

namespace Capture
{
    /// <summary>
    /// The audio data model the capture manager creates: the three audio sessions, the sound-card
    /// recording, session tags, the list of recorded songs and joining of recordings.
    /// </summary>
    public class AudioDataModel : ICaptureAudioDataModel
    {
        /// <summary>
        /// The concrete owner, used for its opened-source info, post-processing, item actions and
        /// report address.
        /// </summary>
        private readonly CaptureDataModel owner;

        /// <summary>
        /// Runs inside CaptureDataModel's constructor after its Engine exists, because the sound
        /// recording reads Engine.SoundCard; the feature starts enabled.
        /// </summary>
        public AudioDataModel(CaptureDataModel captureDataModel, ICaptureAudioConfig config)
            : base(captureDataModel)
        {
            owner = captureDataModel;
            Config = config;
            SoundRecording = new SoundRecording(captureDataModel, captureDataModel.Engine.SoundCard);
            // The tagging session is held in the base's field and property; both are set here.
            this.SoundRecordingWithTaggingAudioSession = _soundRecordingWithTaggingAudioSession = new SoundRecordingWithTaggingSession(captureDataModel);
            IsFeatureEnabled = true;
        }

        #region items

        /// <summary>
        /// Session tags fill in what the item has no own tag for.
        /// </summary>
        public override void AddItem(CapturedItem item)
        {
            // Read once into a local, so the check and the apply below work on the same tags
            // object.
            var tags = CurrentSessionTags;
            if (IsSessionTagsActive && tags != null && !tags.IsEmpty)
            {
                applySessionTags(item.CoreItem, tags);
            }

            // Tags are applied before base.AddItem, so the item is stored with its final tags.
            base.AddItem(item);
        }

        /// <summary>
        /// Fills only empty fields. A text tag is copied when the item's is null or empty and the
        /// session's is not. The year is copied when the item's is zero or less and the session's
        /// text parses as an int: "1999" gives 1999, while "late 90s" leaves the year unchanged.
        /// The item is marked as session-tagged, with tag source SESSION, even when nothing was
        /// filled.
        /// </summary>
        private static void applySessionTags(ICaptureCoreItem coreItem, SessionTags tags)
        {
            if (string.IsNullOrEmpty(coreItem.Tags.Artist) && !string.IsNullOrEmpty(tags.Artist)) coreItem.Tags.Artist = tags.Artist;
            if (string.IsNullOrEmpty(coreItem.Tags.Album) && !string.IsNullOrEmpty(tags.Album)) coreItem.Tags.Album = tags.Album;
            if (string.IsNullOrEmpty(coreItem.Tags.Genre) && !string.IsNullOrEmpty(tags.Genre)) coreItem.Tags.Genre = tags.Genre;
            int year;
            if (coreItem.Tags.Year <= 0 && int.TryParse(tags.Year, out year)) coreItem.Tags.Year = year;
            coreItem.HasAppliedSessionTags = true;
            coreItem.TagsSource = TagsSource.SESSION;
        }

        #endregion

        #region session tags

        /// <summary>
        /// Disabling also deactivates, so active is never left true while disabled; enabling does
        /// not reactivate on its own.
        /// </summary>
        public override void setIsSessionTagsEnabled(bool value)
        {
            IsSessionTagsEnabled = value;
            if (!value)
            {
                IsSessionTagsActive = false;
            }
        }

        public override void setIsSessionTagsActive(bool value)
        {
            // Active turns on only while enabled and with non-empty current tags, so a call with
            // true can still leave it false.
            IsSessionTagsActive = value && IsSessionTagsEnabled && CurrentSessionTags != null && !CurrentSessionTags.IsEmpty;
        }

        public override void setCurrentSessionTags(SessionTags value)
        {
            // Any non-null value enables the feature, but only a non-empty one activates it; null
            // both disables and deactivates. The change is notified before the two flags are set.
            CurrentSessionTags = value;
            Notify("CurrentSessionTags");
            IsSessionTagsEnabled = value != null;
            IsSessionTagsActive = value != null && !value.IsEmpty;
        }

        /// <summary>
        /// The ID3 genres, keyed by their number.
        /// </summary>
        public override Dictionary<string, string> GetGenreDictionary()
        {
            // Keys are the array indexes as decimal strings, so "0" maps to "Blues" and the keys
            // run from "0" to "79". A new dictionary is built on every call.
            var genres = new Dictionary<string, string>();
            for (int i = 0; i < Id3Genres.Length; i++)
            {
                genres[i.ToString()] = Id3Genres[i];
            }

            return genres;
        }

        /// <summary>
        /// An entry's position is its ID3 genre number, so the order must stay as it is and new
        /// entries may only be appended.
        /// </summary>
        private static readonly string[] Id3Genres = new[]
        {
            "Blues", "Classic Rock", "Country", "Dance", "Disco", "Funk", "Grunge", "Hip-Hop", "Jazz", "Metal",
            "New Age", "Oldies", "Other", "Pop", "R&B", "Rap", "Reggae", "Rock", "Techno", "Industrial",
            "Alternative", "Ska", "Death Metal", "Pranks", "Soundtrack", "Euro-Techno", "Ambient", "Trip-Hop", "Vocal", "Jazz+Funk",
            "Fusion", "Trance", "Classical", "Instrumental", "Acid", "House", "Game", "Sound Clip", "Gospel", "Noise",
            "AlternRock", "Bass", "Soul", "Punk", "Space", "Meditative", "Instrumental Pop", "Instrumental Rock", "Ethnic", "Gothic",
            "Darkwave", "Techno-Industrial", "Electronic", "Pop-Folk", "Eurodance", "Dream", "Southern Rock", "Comedy", "Cult", "Gangsta",
            "Top 40", "Christian Rap", "Pop/Funk", "Jungle", "Native American", "Cabaret", "New Wave", "Psychadelic", "Rave", "Showtunes",
            "Trailer", "Lo-Fi", "Tribal", "Acid Punk", "Acid Jazz", "Polka", "Retro", "Musical", "Rock & Roll", "Hard Rock",
        };

        #endregion

        #region join

        /// <summary>
        /// Joins the files of the items, in the given order, into one file next to the first
        /// one (ffmpeg's concat, without re-encoding). Does nothing unless CanJoinItems allows it.
        /// </summary>
        public override void JoinItems(List<CapturedItem> items)
        {
            // A null list and a join that CanJoinItems refuses both return silently, before any
            // file is checked.
            if (items == null || !CanJoinItems(items))
            {
                return;
            }

            var files = items.Select(i => i.CoreItem.GetFilePathForJoining()).ToList();
            // FirstOrDefault finds the first empty or no longer existing path; one such file drops
            // the whole join with a warning that names it.
            var missing = files.FirstOrDefault(f => string.IsNullOrEmpty(f) || !File.Exists(f));
            if (missing != null)
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, "AudioDataModel.JoinItems(): file not found: " + missing);
                return;
            }

            var first = files[0];
            // The target sits next to the first file, with " (joined)" before its extension:
            // C:\Rec\song.mp3 gives C:\Rec\song (joined).mp3. The -y below lets ffmpeg overwrite
            // an earlier join of that name.
            var target = Path.Combine(Path.GetDirectoryName(first), Path.GetFileNameWithoutExtension(first) + " (joined)" + Path.GetExtension(first));
            // A temporary list file feeds ffmpeg's concat demuxer; the finally block deletes it
            // whatever the outcome.
            var listFile = Path.GetTempFileName();
            try
            {
                // Each line reads file '<path>'. A single quote inside a path becomes '\'' (close,
                // escaped quote, reopen), so it's.mp3 is written as 'it'\''s.mp3'.
                File.WriteAllLines(listFile, files.Select(f => "file '" + f.Replace("'", "'\\''") + "'"));
                // -safe 0 lets the list hold absolute paths, and -c copy joins the streams without
                // re-encoding, so the files must share one format.
                var args = string.Format("-y -f concat -safe 0 -i \"{0}\" -c copy \"{1}\"", listFile, target);
                // Blocks until ffmpeg ends and cannot be cancelled; a failed run shows up as an
                // exception caught below or as a missing target.
                IxroVex.VideoEditor.FFMpegHelper.RunFFMpegAsync(args, System.Threading.CancellationToken.None).Wait();
                if (!File.Exists(target))
                {
                    Logger.Instance().WriteLog(LogLevels.logERROR, "AudioDataModel.JoinItems(): ffmpeg made no file " + target);
                    return;
                }

                // The first item now stands for the whole recording.
                var firstItem = items[0];
                // The old path is kept as the backup before the first item's path is switched to
                // the joined file.
                firstItem.CoreItem.BackupFilePath = firstItem.CoreItem.FilePath;
                firstItem.CoreItem.FilePath = target;
                // The counters become sums over all items: items of 120 and 95 seconds give 215.
                firstItem.CoreItem.TotalCompleted = items.Sum(i => i.CoreItem.TotalCompleted);
                firstItem.CoreItem.RecordedDuration = items.Sum(i => i.CoreItem.RecordedDuration);
                // As a finished item it goes through post-processing, which takes the joined file into the media organizer.
                owner.PostProcessing.AddRippedFile(CaptureDataModel.getItemData4PPQ(firstItem.CoreItem), firstItem.TormeraItem);
                // The other items are removed through the owner with Remove, which needs no
                // allowed-action check; their files are not deleted here.
                foreach (var other in items.Skip(1))
                {
                    owner.DoActionForCaptureItem(other, CapturedItemAction.Remove);
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from ffmpeg, is only logged, so no exception leaves
                // JoinItems.
                Logger.Instance().WriteLog(LogLevels.logERROR, "AudioDataModel.JoinItems(): " + e.Message);
            }
            finally
            {
                // Errors while deleting the list file are ignored.
                try { File.Delete(listFile); } catch (Exception) { }
            }
        }

        #endregion

        #region operations

        public override void StartOperations()
        {
            // Starting audio only activates the owner's opened-source info; no session starts
            // here.
            owner.OpenedSourceInfo.Activate();
        }

        public override void StopOperations()
        {
            StopAll();
        }

        public override void Cleanup()
        {
            StopAll();
            // Stops first, then empties the base's item list and reapplies the filters so the
            // shown list empties too.
            items.Clear();
            ApplyCurrentFilters();
        }

        public override void StopAll()
        {
            StopCaptureSession();
        }

        public override string getReportProblemUrl()
        {
            // Uses the live session's info while one runs, else the last session's, so a report
            // made after a stop still names its method.
            return owner.GetReportProblemUrl(ActiveSession != null ? ActiveSession.CurrentSessionInfo : LastCaptureSession);
        }

        /// <summary>
        /// Takes the audio methods and sites of the server's capture-session data.
        /// </summary>
        public void ApplyServerData(Server_CaptureSessionsData data)
        {
            // Called from the owner's LoadCaptureSessionsData with only the audio sites but every
            // method.
            setSessionInformations(data);
            setLastSelectedSession();
        }

        #endregion
    }
}
