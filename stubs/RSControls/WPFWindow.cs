// Replaces BelsaTra.RSControls.WPFWindow of the maker's RSControls library: the base window of the program's
// windows. It hands the multimedia keys (play/pause, next, volume ...) pressed in any of its windows to the
// one handler the player registers in MediaKeyHandler.
using System;
using System.Windows;
using System.Windows.Input;

namespace BelsaTra.RSControls
{
    public class WPFWindow : Window
    {
        /// <summary>
        /// Handler of the media keys, shared by every window (the global player registers itself here).
        /// It sets e.Handled for the keys it consumes.
        /// </summary>
        public static Action<KeyEventArgs> MediaKeyHandler { get; set; }

        public WPFWindow()
        {
            PreviewKeyDown += WPFWindow_PreviewKeyDown;
        }

        private static bool IsMediaKey(Key key)
        {
            switch (key)
            {
                case Key.MediaPlayPause:
                case Key.MediaStop:
                case Key.MediaNextTrack:
                case Key.MediaPreviousTrack:
                case Key.VolumeMute:
                case Key.VolumeUp:
                case Key.VolumeDown:
                case Key.Play:
                    return true;
                default:
                    return false;
            }
        }

        private void WPFWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var handler = MediaKeyHandler;
            if (handler != null && !e.Handled && IsMediaKey(e.Key))
                handler(e);
        }
    }
}
