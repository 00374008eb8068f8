/*
 * Five states for the main item button; None is zero and the default.
 */
namespace Music
{
    public enum MainItemButtonStates
    {
        None,
        CanPlay,
        CanStop,
        CanWish,
        CanUnwish
    }
}
