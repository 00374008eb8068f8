namespace Capture
{
    /// <summary>
    /// The small always-on-top window a screen recording shows (state, recorded time, stop).
    /// </summary>
    public interface IRecordScreenVideoSticker
    {
        bool IsShown { get; }
        void Show();
        void Hide();
        void UpdateState(RecordScreenVideoSessionState state);
    }
}
