/*
 * Getter and setter pairs for application options: extended logging, sound card, trim silence,
 * download retries, video resolution and fps, simultaneous recordings and temp folder.
 * GetDefaultSoundCard and GetDefaultLogFolderPath are read-only, and SignOut and
 * ResetDialogsToFirstTime are actions rather than settings. Resolution is an int and fps a double.
 */
using System.Collections.Generic;

namespace IxroVex
{
    public interface IOptionsBridge
    {
        bool GetExtendedLoggingState();
        void SetExtendedLoggingState(bool state);
        List<string> GetSoundCardList();
        string GetSelectedSoundCard();
        string GetDefaultSoundCard();
        void SetSelectedSoundCard(string soundCard);
        void SignOut();
        void ResetDialogsToFirstTime();
        bool IsTrimSilenceEnabled();
        void SetTrimSilence(bool newValue);
        int GetRetryDownloadCount();
        void SetRetryDownloadCount(int newValue);
        int GetVideoResolution();
        void SetVideoResolution(int newValue);
        int GetSimultaneousRecordingsNr();
        void SetSimultaneousRecordingsNr(int newValue);
        double GetVideoFps();
        void SetVideoFps(double newValue);
        bool GetVideoFPSAutodetection();
        void SetVideoFPSAutodetection(bool newValue);
        string GetTempFolder();
        void SetTempFolder(string newValue);
        string GetDefaultLogFolderPath();
    }
}
