namespace IxroVex
{
    /// <summary>
    /// What the left side list of the radio view restricts by; the server reports it as the
    /// view's "leftSideMode".
    /// </summary>
    public enum eLeftSideNavigationType
    {
        genre = 0,
        country = 1,
        language = 2
    }
}
