namespace ManagedInterfaces
{
    /// <summary>
    /// What the files dragged onto the music organizer are when a second device is active: none can
    /// be dropped, only local files, only files of the second device, or both.
    /// </summary>
    public enum ETypeOfMODraggedFiles_SecondDeviceActivated
    {
        None = 0,
        LocalFiles,
        SecondDeviceFiles,
        Mixed,
    }
}
