namespace SearchMusic
{
    /// <summary>
    /// A row of the rich result panels: header rows (album titles), image rows (covers), normal
    /// rows (tracks) and rows that may wrap onto two lines.
    /// </summary>
    public interface IRichPanelItem
    {
        bool isHeaderItem();
        bool isImageItem();
        bool isNormalItem();
        bool displayOnTwoLines();
    }
}
