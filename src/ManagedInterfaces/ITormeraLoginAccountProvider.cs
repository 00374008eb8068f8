namespace ManagedInterfaces
{
    /// <summary>
    /// Gives the account that server sessions are opened for.
    /// </summary>
    public interface ITormeraLoginAccountProvider
    {
        /// <summary>
        /// The signed-in account, or the anonymous account when nobody is signed in.
        /// </summary>
        ITormeraLoginAccount getCurrentAccount();
    }
}
