using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EncodingProfiles;
using IxroVex.VideoEditor;
using ManagedConfig;

namespace IxroVex
{
    /// <summary>
    /// The encoding profiles of the program (audio, high-quality audio, video), the selection of
    /// each kind kept in the settings, and GPU encoding: which hardware encoder ffmpeg can use
    /// on this machine and whether it is switched on. The program's encoding business logic is
    /// the instance.
    /// </summary>
    public abstract class EncodingProfilesDataModel : ManagedInterfaces.BindableObject
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger("EncodingProfiles");

        public static EncodingProfilesDataModel Instance { get; protected set; }

        private readonly List<Profile> audioProfiles;
        private readonly List<Profile> videoProfiles;
        private readonly object hardwareLock = new object();
        private HardwareAccelerationKey? availableHardwareAccelerationKey;
        private readonly Dictionary<HardwareAccelerationKey, bool> hardwareAvailability = new Dictionary<HardwareAccelerationKey, bool>();
        private HardwareAccelerationKey usedHardwareAcceleration = HardwareAccelerationKey.NotAvailable;

        protected EncodingProfilesDataModel()
        {
            audioProfiles = createAudioProfiles();
            videoProfiles = createVideoProfiles();

            Audio = new ProfileGroup(audioProfiles.Where(p => !p.EncodingProfileSettings.IsLossless).ToList(),
                () => EncodingProfilesConfig.Instance.AudioProfile);
            AudioHq = new ProfileGroup(audioProfiles.Where(p => p.EncodingProfileSettings.IsLossless || p.EncodingProfileSettings.IsKeepOriginal).ToList(),
                () => EncodingProfilesConfig.Instance.AudioHqProfile);
            Video = new ProfileGroup(videoProfiles,
                () => EncodingProfilesConfig.Instance.VideoProfile);
        }

        /// <summary>
        /// Profiles for normal recordings and conversions.
        /// </summary>
        public ProfileGroup Audio { get; private set; }

        /// <summary>
        /// Profiles for lossless recordings.
        /// </summary>
        public ProfileGroup AudioHq { get; private set; }

        public ProfileGroup Video { get; private set; }

        public List<Profile> GetAllProfiles(bool isAudio)
        {
            return new List<Profile>(isAudio ? audioProfiles : videoProfiles);
        }

        public Profile GetProfileByName(string name)
        {
            return audioProfiles.Concat(videoProfiles).FirstOrDefault(p => p.Name == name);
        }

        #region built-in profiles

        private static readonly string[] lossyAudioFormats = { "MP3", "AAC", "M4A", "OGG", "WMA" };
        private static readonly string[] losslessAudioFormats = { "FLAC", "WAV" };
        private static readonly int[] bitRates = { 96, 128, 160, 192, 256, 320 };
        private static readonly int[] sampleRates = { 44100, 96000, 192000 };

        private static string audioCodec(string format)
        {
            switch (format)
            {
                case "MP3": return "libmp3lame";
                case "AAC":
                case "M4A": return "aac";
                case "OGG": return "libvorbis";
                case "WMA": return "wmav2";
                case "FLAC": return "flac";
                default: return "pcm_s16le";
            }
        }

        /// <summary>
        /// Per format: a keep-original profile (keeps the source's format, no re-encoding)
        /// and read-only profiles per bit rate (lossy) or sample rate (lossless).
        /// Example names: "MP3_KEEP", "MP3_320", "FLAC_96000".
        /// </summary>
        private static List<Profile> createAudioProfiles()
        {
            var list = new List<Profile>();
            foreach (var format in lossyAudioFormats)
            {
                list.Add(new Profile(format + "_KEEP", format + " (keep original quality)", true, true,
                    new ProfileSettings { EncodingProfileContainerFormat = format, IsKeepOriginal = true, Codec = audioCodec(format) }));
                foreach (var bitRate in bitRates)
                    list.Add(new Profile(format + "_" + bitRate, format + " " + bitRate + " kbit/s", true, true,
                        new ProfileSettings { EncodingProfileContainerFormat = format, EncodingProfileBitRate = bitRate, EncodingProfileSampleRate = 44100, Codec = audioCodec(format) }));
            }
            foreach (var format in losslessAudioFormats)
            {
                list.Add(new Profile(format + "_KEEP", format + " (keep original quality)", true, true,
                    new ProfileSettings { EncodingProfileContainerFormat = format, IsKeepOriginal = true, IsLossless = true, Codec = audioCodec(format) }));
                foreach (var sampleRate in sampleRates)
                    list.Add(new Profile(format + "_" + sampleRate, format + " " + sampleRate + " Hz", true, true,
                        new ProfileSettings { EncodingProfileContainerFormat = format, EncodingProfileSampleRate = sampleRate, IsLossless = true, Codec = audioCodec(format) }));
            }
            return list;
        }

        private static List<Profile> createVideoProfiles()
        {
            return new List<Profile>
            {
                new Profile("VIDEO_KEEP", "Keep original video", false, true,
                    new ProfileSettings { EncodingProfileContainerFormat = "MP4", IsKeepOriginal = true, Codec = "copy" }),
                new Profile("MP4_H264", "MP4 (H.264)", false, true,
                    new ProfileSettings { EncodingProfileContainerFormat = "MP4", EncodingProfileBitRate = 4000, Codec = "libx264" }),
                new Profile("MP4_HEVC", "MP4 (H.265)", false, true,
                    new ProfileSettings { EncodingProfileContainerFormat = "MP4", EncodingProfileBitRate = 2500, Codec = "libx265" }),
                new Profile("WMV", "WMV", false, true,
                    new ProfileSettings { EncodingProfileContainerFormat = "WMV", EncodingProfileBitRate = 4000, Codec = "wmv2" }),
            };
        }

        #endregion

        #region GPU encoding

        private static string ffmpegEncoderOf(HardwareAccelerationKey key)
        {
            switch (key)
            {
                case HardwareAccelerationKey.NVIDIAH264HardwareAcceleration: return "h264_nvenc";
                case HardwareAccelerationKey.NVIDIAHEVCHardwareAcceleration: return "hevc_nvenc";
                case HardwareAccelerationKey.IntelH264HardwareAcceleration: return "h264_qsv";
                case HardwareAccelerationKey.IntelHEVCHardwareAcceleration: return "hevc_qsv";
                case HardwareAccelerationKey.AMDH264HardwareAcceleration: return "h264_amf";
                case HardwareAccelerationKey.AMDHEVCHardwareAcceleration: return "hevc_amf";
                default: return null;
            }
        }

        /// <summary>
        /// The first GPU encoder (H.264 before HEVC, NVIDIA, Intel, AMD) that encodes a short
        /// test clip on this machine; NotAvailable when none does. Found once and remembered.
        /// </summary>
        public HardwareAccelerationKey GetAvailableHardwareAccelerationKey()
        {
            lock (hardwareLock)
            {
                if (availableHardwareAccelerationKey == null)
                {
                    availableHardwareAccelerationKey = HardwareAccelerationKey.NotAvailable;
                    var order = new[]
                    {
                        HardwareAccelerationKey.NVIDIAH264HardwareAcceleration, HardwareAccelerationKey.IntelH264HardwareAcceleration,
                        HardwareAccelerationKey.AMDH264HardwareAcceleration, HardwareAccelerationKey.NVIDIAHEVCHardwareAcceleration,
                        HardwareAccelerationKey.IntelHEVCHardwareAcceleration, HardwareAccelerationKey.AMDHEVCHardwareAcceleration,
                    };
                    foreach (var key in order)
                    {
                        if (IsGPUHardwareAccelerationAvailable(key))
                        {
                            availableHardwareAccelerationKey = key;
                            break;
                        }
                    }
                }
                return availableHardwareAccelerationKey.Value;
            }
        }

        /// <summary>
        /// Whether ffmpeg can encode with this GPU encoder here (tested once per key).
        /// </summary>
        public bool IsGPUHardwareAccelerationAvailable(HardwareAccelerationKey key)
        {
            string encoder = ffmpegEncoderOf(key);
            if (encoder == null)
                return false;

            lock (hardwareLock)
            {
                bool available;
                if (!hardwareAvailability.TryGetValue(key, out available))
                {
                    available = testEncoder(encoder);
                    hardwareAvailability[key] = available;
                    logger.Info("GPU encoder " + encoder + (available ? " is" : " is not") + " available");
                }
                return available;
            }
        }

        /// <summary>
        /// Switches encoding with the given GPU encoder on or off.
        /// </summary>
        public void SetGPUHardwareAcceleration(HardwareAccelerationKey key, bool enable)
        {
            var newValue = enable ? key : HardwareAccelerationKey.NotAvailable;
            if (usedHardwareAcceleration != newValue)
            {
                usedHardwareAcceleration = newValue;
                Notify("UsedHardwareAcceleration");
                Notify("IsGPUHardwareAccelerationOn");
            }
        }

        public HardwareAccelerationKey UsedHardwareAcceleration
        {
            get { return usedHardwareAcceleration; }
        }

        public bool IsGPUHardwareAccelerationOn
        {
            get { return usedHardwareAcceleration != HardwareAccelerationKey.NotAvailable; }
        }

        /// <summary>
        /// The video encoder ffmpeg uses for a profile: the GPU encoder of the same codec when
        /// one is switched on.
        /// </summary>
        public string GetVideoEncoder(Profile profile)
        {
            string codec = profile.EncodingProfileSettings.Codec;
            string gpu = ffmpegEncoderOf(usedHardwareAcceleration);
            if (gpu != null && ((codec == "libx264" && gpu.StartsWith("h264")) || (codec == "libx265" && gpu.StartsWith("hevc"))))
                return gpu;
            return codec;
        }

        /// <summary>
        /// Encodes a tenth of a second of a black picture with the encoder; the encoder works when
        /// ffmpeg ends without error within 15 s.
        /// </summary>
        private static bool testEncoder(string encoder)
        {
            try
            {
                return FFMpegHelper.RunFFMpegAsync("-hide_banner -v error -f lavfi -i color=c=black:s=256x144:d=0.1 -c:v " + encoder + " -f null -",
                    line => { }, new CancellationTokenSource(15000).Token).Result;
            }
            catch (Exception e)
            {
                logger.Warn("ffmpeg not run to test " + encoder + ": " + e.Message);
                return false;
            }
        }

        #endregion
    }
}
