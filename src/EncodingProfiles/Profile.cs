namespace EncodingProfiles
{
    /// <summary>
    /// An encoding profile the user can choose for recordings and conversions. Built-in profiles
    /// are read-only.
    /// </summary>
    public class Profile
    {
        public Profile(string name, string friendlyName, bool isAudio, bool isReadOnly, ProfileSettings settings)
        {
            Name = name;
            FriendlyName = friendlyName;
            IsAudio = isAudio;
            IsReadOnly = isReadOnly;
            EncodingProfileSettings = settings ?? new ProfileSettings();
        }

        /// <summary>
        /// The unique name the settings store.
        /// </summary>
        public string Name { get; private set; }

        public string FriendlyName { get; private set; }

        public bool IsAudio { get; private set; }

        public bool IsReadOnly { get; private set; }

        public ProfileSettings EncodingProfileSettings { get; private set; }

        public override string ToString()
        {
            return FriendlyName;
        }
    }
}
