/*
 * Holds the result of cutting one track from the raw stream: output file, identifier, length in
 * milliseconds, begin and end byte offsets, and fade durations.
 */
using System;
using System.Linq;

namespace IxroVex
{
    public class CutRawTrackParams
    {
        public string guid;
        public string filePath;
        public int trackLengthMilliseconds;

        public long trackBegin; // In Bytes or -1 for unknown
        public long trackEnd; // In Bytes or -1 for unknown

        public UInt32 fadeBegin; // Duration (in millisec) from beginning of cut track, where fade-in should be applied
        public UInt32 fadeEnd; // Duration (in millisec) from end of cut track, where fade-out should be applied
    }
}
