/*
 * Read-only favorite entry contract exposing a name, a uid string and an integer ItemId.
 */
namespace IxroVex.Favorites
{
    public interface IFavoriteItem
    {
        string Name { get; }
        string Uid { get; }
        int ItemId { get; }
    }
}
