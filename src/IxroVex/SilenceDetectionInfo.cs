/*
 * Holds one silence detection result: quality level, sequence, two raw values and buffer size.
 * setEndSilenceResult uses usedBuffer and ui2 to place the track end.
 */
using System;

namespace IxroVex
{
    public class SilenceDetectionInfo
    {
        public int    silenceQualityThresholdLevel;
        public string sequence;
        public UInt32 ui1;
        public UInt32 ui2;
        public UInt32 usedBuffer;

        public string toLog()
        {
            return String.Format("ui1={0}, ui2={1}, usedBuffer={2}, sequence={3}, qualityThresholdLevel={4}", ui1, ui2, usedBuffer, sequence, silenceQualityThresholdLevel);
        }
    }
}
