/*
 * Three video stream states; Stopped is zero, the default for an unset field.
 */
namespace Capture
{
    public enum VideoStreamState
    {
        Stopped,
        Precreated,
        Started,
    }
}
