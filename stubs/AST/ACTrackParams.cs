// Replaces the audio cutter's (AC engine's) parameter type AST.ACTrackParams: what the engine needs to cut
// one recorded track out of a stream buffer. Plain data; the engine itself is a host (no audio work here).
using System;

namespace AST
{
	/// <summary>One track to cut: which recording (tormeraId), which file, and where it begins and ends.</summary>
	public class ACTrackParams
	{
		public string TormeraId { get; set; }
		public string FilePath { get; set; }
		/// <summary>Byte position of the track's begin in the file.</summary>
		public long BeginPosition { get; set; }
		/// <summary>Byte position of the track's end in the file.</summary>
		public long EndPosition { get; set; }
	}
}
