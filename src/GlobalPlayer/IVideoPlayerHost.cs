/*
 * Gives a video player its parent control and its host element, both as WPF UIElements.
 */
namespace GlobalPlayer
{
    public interface IVideoPlayerHost
    {
        System.Windows.UIElement getParentControl();
        System.Windows.UIElement getMfcVideoHost();
    }
}
