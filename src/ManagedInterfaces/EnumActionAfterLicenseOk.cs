namespace ManagedInterfaces
{
    /// <summary>
    /// What the program does after a licence key was accepted.
    /// </summary>
    public enum EnumActionAfterLicenseOk
    {
        None = 0,
        RestartTormera,
        ChangeView,
        CloseDialog,
    }
}
