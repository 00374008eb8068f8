namespace GlobalPlayer
{
    /// <summary>
    /// A place in the GUI that can hold the video host: the main tab, the mini player, the
    /// item-display-only window and the detached window each provide one.
    /// </summary>
    public interface IVideoPlayerUserControl
    {
        /// <summary>
        /// The panel the video host is added to.
        /// </summary>
        System.Windows.Controls.Panel VideoPlaceHolder { get; }

        void setVisible(bool visible);
    }
}
