/*
 * Enumerates four video panels; ChooseSource is zero and so the default value.
 */
namespace Capture
{
    public enum ActiveVideoPanel
    {
        ChooseSource,
        SourcePreview,
        RecordingList,
        BatchRecording,
    }
}
