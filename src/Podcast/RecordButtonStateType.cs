/*
 * The two states a record button can show: Start or Stop.
 */
namespace Podcast
{
    public enum RecordButtonStateType
    {
        Start,
        Stop
    }
}
