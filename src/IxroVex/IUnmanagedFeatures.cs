/*
 * Access point for features behind one interface: it creates lyrics, movie and subtitle
 * autotaggers, returns the audio cutter, options bridge and fingerprint manager, and exposes file
 * actions such as normalizing, burning to CD and plugin import, plus paired register and
 * unregister calls for disturbers.
 */
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using System.Collections;
using System.Collections.Generic;


namespace IxroVex
{
    public interface IUnmanagedFeatures
    {
        ILyricsAutotagger createLyricsAutotagger();
        IMovieAutotagger createMovieAutotagger();
        ISubtitlesAutotagger createSubtitlesAutotagger();
        IAudioCutter getAudioCutter();
        IOptionsBridge getOptionsBridge();
        bool normalizeFile(string filePath);
        void executeRC(string filePath);
        void burnToCD(IEnumerable<MediaManager.ViewModel.MediaFileVm> files);
        IFingerPrintManager getFingerPrintManager();
        void importPlugin(String file);
        void registerTormeraDisturber(ICODisturberManaged disturber);
        void unregisterTormeraDisturber(ICODisturberManaged disturber);
        ICOMediatorManaged createCOMediatorManaged();

    }

}
