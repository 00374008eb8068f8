/*
 * Changes a capabilities state can undergo: enable, disable or update.
 */
namespace Wishlist
{
    public enum MedialoadCapabilitiesStateChange
    {
        Enable,
        Disable,
        Update
    }
}
