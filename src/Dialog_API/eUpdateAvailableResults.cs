namespace Dialog_API
{
    /// <summary>Update state the server reports (UpdateBlockUpdate.UpdateButtonState).</summary>
    public enum eUpdateAvailableResults
    {
        NoUpdate = 0,
        FreeUpdate = 1,
        PaidUpdate = 2,
        EmergencyUpdate = 3
    }
}
