namespace ManagedInterfaces
{
    /// <summary>
    /// Actions of the music organizer's tags menu.
    /// </summary>
    public enum TagsMenuActions
    {
        EditTags = 0,
        AutoTagging,
        ManualTagsSearch,
        RemoveTags,
        SaveTags,
        UndoTags,
        RenameFiles,
    }
}
