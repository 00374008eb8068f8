namespace ManagedInterfaces
{
    /// <summary>
    /// Outcome of a sign-in attempt as shown to the user.
    /// </summary>
    public enum LoginErrorMessageType
    {
        NoError = 0,
        Error_InvalidAccount,
        Error_InvalidPassword,
        Error_SessionCreationFailed,
    }
}
