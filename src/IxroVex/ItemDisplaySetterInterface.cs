namespace IxroVex
{
    /// <summary>
    /// A tab that shows list rows linked to living display data. It is told when another item is
    /// displayed or played, so it links its matching rows to that item.
    /// </summary>
    public interface ItemDisplaySetterInterface
    {
        void setItemDisplay(object o);
        void setItemPlay(object o);
    }
}
