// Stands in for the callback interface of the unmanaged capture engine: the session and item
// events the engine reports to the program.
namespace CaptureEngine
{
    public interface ICaptureEngineListener
    {
        void OnSessionStarted(string sessionId);
        void OnSessionFinished(string sessionId);
        void OnItemCreated(CaptureEngineItem item);
        void OnItemStarted(CaptureEngineItem item);
        void OnItemProgress(CaptureEngineItem item);
        void OnItemFinished(CaptureEngineItem item);
        void OnItemStopped(CaptureEngineItem item);
        void OnItemFailed(CaptureEngineItem item);
        void OnItemDestroyed(CaptureEngineItem item);
        void OnItemRemoved(CaptureEngineItem item);
        void OnStreamingProcessCreated(int processId, string processName);
        void OnStreamingProcessDestroyed(int processId, string processName);
    }
}
