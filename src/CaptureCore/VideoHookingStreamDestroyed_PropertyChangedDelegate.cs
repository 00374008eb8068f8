namespace CaptureCore
{
    /// <summary>
    /// Called when a captured item's video hooking stream is destroyed or comes back.
    /// </summary>
    public delegate void VideoHookingStreamDestroyed_PropertyChangedDelegate();
}
