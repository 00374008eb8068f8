namespace Capture
{
    /// <summary>
    /// Mode under which we will operate during infobox session.
    /// </summary>
    public enum InfoBoxMode
    {
        /// <summary>
        /// Values are compared by name, so adding members changes which ones NeedToShowInfoBox has
        /// to handle.
        /// </summary>
        SelectOptions,
        PreselectOptions,
        ChangeSettings,
        DragAndDrop,
        CopyPasteLink,
        NotifyInfo, // used when we notify user about a response result from the server.
        Connect // used to call open url in browser.
    }
}
