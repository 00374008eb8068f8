/*
 * Recording indicator states; NONE and WITH_TRACK alias the two circle values.
 */
namespace IxroVex
{
    public enum RecordingStateType
    {
        YellowCircle,
        RedCircle,
        NONE = YellowCircle,
        WITH_TRACK = RedCircle
    }
}
