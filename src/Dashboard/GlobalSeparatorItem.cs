/*
 * A list item with no members beyond those of ListItemBase.
 */
namespace Dashboard
{
    public class GlobalSeparatorItem : IxroVex.ListItemBase
    {
    }
}
