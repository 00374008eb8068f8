namespace DVDRip
{
    /// <summary>
    /// What the DVD rip wizard's data model tells its business logic about the user's choices.
    /// </summary>
    public interface IDVDRipBusinessLogic
    {
        /// <summary>
        /// The user picked another title; an empty title means none.
        /// </summary>
        void OnSelectedDvdTitleChanged(string title);

        void OnSelectedAudioStreamChanged();
    }
}
