/*
 * Delegate signature for handlers of playback position change events.
 */
namespace IxroVex.AudioCutter
{
    public delegate void PlaybackPositionChangedEventHandler(object sender, PlaybackPositionChangedEventArgs e);
}
