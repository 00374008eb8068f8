namespace GlobalPlayer
{
    /// <summary>
    /// Predefined video window sizes
    /// </summary>
    public enum VideoWindowSize
    {
        /// <summary>
        /// UserDefined is the default value, so the window size is unset until one is chosen.
        /// </summary>
        UserDefined,
        X1,
        X2,
        X5,
        Maximized
    }

}
