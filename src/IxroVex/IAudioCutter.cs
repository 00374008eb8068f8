using System;
using AST;
using ManagedInterfaces;


namespace IxroVex
{
    /// <summary>
    /// Tracks are keyed by tormeraId. CutTrack takes the ACTrackParams that GetTrackParams
    /// returns.
    /// </summary>
    public interface IAudioCutter
    {
        ACTrackParams GetTrackParams(String tormeraId, String filePath);
        bool CutTrack(ACTrackParams trackParams);
        void LoadACStreams();
        void SaveACStreams();
        bool CopyPrePostBuffers(string sourceTormeraId, string targetTormeraId);
        bool RemoveTrack(String tormeraId);
        int GetTimeLength(String filePath);
    }
}
