/*
 * Filter kinds for a TV program left view, and the orders its items can take.
 */
namespace TVPrograms
{
  #region LeftViewFilterType
  public enum LeftViewFilterType
  {
    Channels = 0,
    Genres = 1,
    Time = 2
  } // LeftViewFilterType
  #endregion

  #region ItemsOrderType
  public enum ItemsOrderType
  {
    ranking,
    broadcastName,
    date
  } // ItemsOrderType
  #endregion

} // namespace
