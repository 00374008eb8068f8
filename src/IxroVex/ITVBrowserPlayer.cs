/*
 * URL-based player contract; updateTimeAndPosition takes a PlayerDataModel and signals the end of
 * playback through its out flag, and seekTo takes a percentage.
 */
using GlobalPlayer;

namespace IxroVex
{
    public interface ITVBrowserPlayer
    {
        bool play(string url);
        void stop();

        void setZoomInState(bool zoomIn);

        void updateTimeAndPosition(PlayerDataModel playerDataModel, out bool playEnded);

        void pauseOrResumePlaying();

        bool seekTo(double percent);
        void setMuted(bool muted);

        void setVolume(int volumePercent);
    }
}
