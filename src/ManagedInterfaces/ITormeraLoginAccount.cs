namespace ManagedInterfaces
{
    /// <summary>
    /// An account of the program's server: a user's own account or this installation's
    /// anonymous account.
    /// </summary>
    public interface ITormeraLoginAccount
    {
        string Username { get; }

        string Password { get; }

        bool IsAnonymous { get; }
    }
}
