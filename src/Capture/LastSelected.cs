namespace Capture
{
    /// <summary>
    /// What the user chose last in the capture source list: nothing, a method or a site.
    /// </summary>
    public enum LastSelected
    {
        None = 0,
        Method,
        Site,
    }
}
