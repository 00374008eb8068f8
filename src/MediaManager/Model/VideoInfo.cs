namespace MediaManager.Model
{
	/// <summary>
	/// Video part of a media file: size of the picture and the subtitles known for it (kept as
	/// serialized text, see SubtitleSearchVm).
	/// </summary>
	public class VideoInfo
	{
		public int Width { get; set; }
		public int Height { get; set; }
		public string Subtitles { get; set; }

		/// <summary>
		/// The intervals of the video kept or skipped by the video editor, as serialized text.
		/// </summary>
		public string VideoIntervals { get; set; }

		/// <summary>
		/// Season and episode of a TV series episode; empty for other videos.
		/// </summary>
		public string TvSeasonNumber { get; set; } = string.Empty;
		public string TvEpisodeNumber { get; set; } = string.Empty;
	}
}
