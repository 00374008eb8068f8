// Stand-in for the unmanaged engine (the ripping/audio-cutter engine, lyrics/movie/subtitle
// autotaggers (handed on to the stand-ins in stubs/Autotaggers), CD burner, normalizer, plugin
// importer and the co-operation mediator that the kernel hands out through IUnmanagedFeatures). It does no audio or video work: it reports what
// the engine would report for the input it is given (files that exist or not, lengths read from
// the file size, registered disturbers ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AST;
using IxroVex;
using ManagedInterfaces;

namespace UnmanagedEngine
{
	public class UnmanagedFeaturesStandIn : IUnmanagedFeatures
	{
		private readonly List<ICODisturberManaged> disturbers = new List<ICODisturberManaged>();
		private readonly OptionsBridgeStandIn optionsBridge = new OptionsBridgeStandIn();
		private readonly FingerPrintManagerStandIn fingerPrintManager = new FingerPrintManagerStandIn();
		private readonly AudioCutterStandIn audioCutter = new AudioCutterStandIn();
		private readonly List<string> importedPlugins = new List<string>();

		public IReadOnlyList<ICODisturberManaged> Disturbers { get { lock (disturbers) return disturbers.ToList(); } }
		public IReadOnlyList<string> ImportedPlugins { get { lock (importedPlugins) return importedPlugins.ToList(); } }

		/// <summary>
		/// Folder of the autotaggers' local catalogue (lyrics, movies, subtitles); see stubs/Autotaggers.
		/// </summary>
		public string AutotaggerCatalogFolder { get; set; } = Autotaggers.SubtitlesAutotaggerStandIn.DefaultCatalogFolder;

		public ILyricsAutotagger createLyricsAutotagger() { return new Autotaggers.LyricsAutotaggerStandIn(AutotaggerCatalogFolder); }

		public IMovieAutotagger createMovieAutotagger() { return new Autotaggers.MovieAutotaggerStandIn(AutotaggerCatalogFolder); }

		public ISubtitlesAutotagger createSubtitlesAutotagger() { return new Autotaggers.SubtitlesAutotaggerStandIn(AutotaggerCatalogFolder); }

		public IAudioCutter getAudioCutter() { return audioCutter; }

		public IOptionsBridge getOptionsBridge() { return optionsBridge; }

		/// <summary>
		/// Normalizing succeeds for an existing, non-empty file.
		/// </summary>
		public bool normalizeFile(string filePath)
		{
			return !string.IsNullOrEmpty(filePath) && File.Exists(filePath) && new FileInfo(filePath).Length > 0;
		}

		public void executeRC(string filePath)
		{
			if (!File.Exists(filePath))
				throw new FileNotFoundException("RC file not found", filePath);
		}

		/// <summary>
		/// There is no CD burner here: nothing is burnt.
		/// </summary>
		public void burnToCD(IEnumerable<MediaManager.ViewModel.MediaFileVm> files)
		{
		}

		public IFingerPrintManager getFingerPrintManager() { return fingerPrintManager; }

		public void importPlugin(string file)
		{
			if (string.IsNullOrEmpty(file) || !File.Exists(file))
				throw new FileNotFoundException("plugin file not found", file);
			lock (importedPlugins)
				importedPlugins.Add(file);
		}

		public void registerTormeraDisturber(ICODisturberManaged disturber)
		{
			lock (disturbers)
			{
				if (disturber != null && !disturbers.Contains(disturber))
					disturbers.Add(disturber);
			}
		}

		public void unregisterTormeraDisturber(ICODisturberManaged disturber)
		{
			lock (disturbers)
				disturbers.Remove(disturber);
		}

		public ICOMediatorManaged createCOMediatorManaged() { return new COMediatorStandIn(() => Disturbers); }
	}

	/// <summary>
	/// Critical operations (recording, burning ...): asks the registered disturbers whether they
	/// disturb and tells them when one starts and ends.
	/// </summary>
	public class COMediatorStandIn : ICOMediatorManaged
	{
		private readonly Func<IReadOnlyList<ICODisturberManaged>> disturbers;
		private readonly List<CriticalOperationType> running = new List<CriticalOperationType>();

		public COMediatorStandIn(Func<IReadOnlyList<ICODisturberManaged>> disturbers)
		{
			this.disturbers = disturbers;
		}

		public IReadOnlyList<CriticalOperationType> RunningOperations { get { lock (running) return running.ToList(); } }

		public bool isAnyDisturber(CriticalOperationType coType)
		{
			return disturbers().Any(d => d.isDisturbing(coType));
		}

		public void initiateCO(CriticalOperationType coType)
		{
			lock (running)
				running.Add(coType);
			foreach (ICODisturberManaged d in disturbers())
				d.onCOInitiated(coType);
		}

		public void finalizeCO(CriticalOperationType coType)
		{
			lock (running)
				running.Remove(coType);
			foreach (ICODisturberManaged d in disturbers())
				d.onCOFinalized(coType);
		}
	}

	/// <summary>
	/// Track cutting: positions are kept per track id; the time length is derived from the file
	/// size at 128 kbit/s.
	/// </summary>
	public class AudioCutterStandIn : IAudioCutter
	{
		private readonly Dictionary<string, ACTrackParams> tracks = new Dictionary<string, ACTrackParams>();

		public ACTrackParams GetTrackParams(string tormeraId, string filePath)
		{
			lock (tracks)
			{
				ACTrackParams p;
				if (tormeraId != null && tracks.TryGetValue(tormeraId, out p))
					return p;
				p = new ACTrackParams { TormeraId = tormeraId, FilePath = filePath, BeginPosition = 0, EndPosition = GetTimeLength(filePath) };
				if (tormeraId != null)
					tracks[tormeraId] = p;
				return p;
			}
		}

		public bool CutTrack(ACTrackParams trackParams)
		{
			if (trackParams == null || !File.Exists(trackParams.FilePath) || trackParams.EndPosition <= trackParams.BeginPosition)
				return false;
			lock (tracks)
				tracks[trackParams.TormeraId ?? trackParams.FilePath] = trackParams;
			return true;
		}

		/// <summary>
		/// Where the track positions are kept between runs.
		/// </summary>
		public string StreamsFile { get; set; } = Path.Combine(BelsaTra.Utils.GenUtils.LocalAppDataRoot, "AudioCutterCore", "streams.json");

		public void LoadACStreams()
		{
			if (!File.Exists(StreamsFile))
				return;
			Dictionary<string, ACTrackParams> loaded = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, ACTrackParams>>(File.ReadAllText(StreamsFile));
			if (loaded == null)
				return;
			lock (tracks)
			{
				foreach (var kv in loaded)
					tracks[kv.Key] = kv.Value;
			}
		}

		public void SaveACStreams()
		{
			string json;
			lock (tracks)
				json = Newtonsoft.Json.JsonConvert.SerializeObject(tracks);
			Directory.CreateDirectory(Path.GetDirectoryName(StreamsFile));
			File.WriteAllText(StreamsFile, json);
		}

		public bool CopyPrePostBuffers(string sourceTormeraId, string targetTormeraId)
		{
			lock (tracks)
				return sourceTormeraId != null && tracks.ContainsKey(sourceTormeraId);
		}

		public bool RemoveTrack(string tormeraId)
		{
			lock (tracks)
				return tormeraId != null && tracks.Remove(tormeraId);
		}

		/// <summary>
		/// Length in milliseconds (file size at 128 kbit/s); 0 for a missing file.
		/// </summary>
		public int GetTimeLength(string filePath)
		{
			if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
				return 0;
			long bytes = new FileInfo(filePath).Length;
			return (int)Math.Min(int.MaxValue, bytes * 8 / 128);
		}
	}

	public class FingerPrintManagerStandIn : IFingerPrintManager
	{
		public bool Released { get; private set; }
		public void onLicenseChanged() { }
		public void releaseFingerprintManager() { Released = true; }
	}

	/// <summary>
	/// The engine's options, kept in memory.
	/// </summary>
	public class OptionsBridgeStandIn : IOptionsBridge
	{
		private bool extendedLogging;
		private string selectedSoundCard = "Default";
		private bool trimSilence = true;
		private int retryDownloadCount = 3;
		private int videoResolution = 720;
		private int simultaneousRecordings = 4;
		private double videoFps = 25.0;
		private bool fpsAutodetection = true;
		private string tempFolder = Path.GetTempPath();

		public bool GetExtendedLoggingState() { return extendedLogging; }
		public void SetExtendedLoggingState(bool state) { extendedLogging = state; }
		public List<string> GetSoundCardList() { return new List<string> { "Default" }; }
		public string GetSelectedSoundCard() { return selectedSoundCard; }
		public string GetDefaultSoundCard() { return "Default"; }
		public void SetSelectedSoundCard(string soundCard) { if (GetSoundCardList().Contains(soundCard)) selectedSoundCard = soundCard; }
		public void SignOut() { }
		public void ResetDialogsToFirstTime() { }
		public bool IsTrimSilenceEnabled() { return trimSilence; }
		public void SetTrimSilence(bool newValue) { trimSilence = newValue; }
		public int GetRetryDownloadCount() { return retryDownloadCount; }
		public void SetRetryDownloadCount(int newValue) { retryDownloadCount = Math.Max(0, newValue); }
		public int GetVideoResolution() { return videoResolution; }
		public void SetVideoResolution(int newValue) { videoResolution = newValue; }
		public int GetSimultaneousRecordingsNr() { return simultaneousRecordings; }
		public void SetSimultaneousRecordingsNr(int newValue) { simultaneousRecordings = Math.Max(1, newValue); }
		public double GetVideoFps() { return videoFps; }
		public void SetVideoFps(double newValue) { videoFps = newValue; }
		public bool GetVideoFPSAutodetection() { return fpsAutodetection; }
		public void SetVideoFPSAutodetection(bool newValue) { fpsAutodetection = newValue; }
		public string GetTempFolder() { return tempFolder; }
		public void SetTempFolder(string newValue) { if (!string.IsNullOrEmpty(newValue)) tempFolder = newValue; }
		public string GetDefaultLogFolderPath() { return Path.Combine(Path.GetTempPath(), "IxroVexLogs"); }
	}
}
