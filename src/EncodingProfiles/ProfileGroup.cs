using System.Collections.Generic;
using System.Linq;

namespace EncodingProfiles
{
    /// <summary>
    /// The profiles of one kind (audio, high-quality audio, video) and the one selected for it.
    /// </summary>
    public class ProfileGroup
    {
        private readonly System.Func<string> readSelectedName;
        private readonly System.Action<string> writeSelectedName;

        public ProfileGroup(List<Profile> profiles, System.Func<string> readSelectedName, System.Action<string> writeSelectedName)
        {
            Profiles = profiles;
            this.readSelectedName = readSelectedName;
            this.writeSelectedName = writeSelectedName;
        }

        public List<Profile> Profiles { get; private set; }

        /// <summary>
        /// The profile named in the settings; the first profile when the name is unknown.
        /// </summary>
        public Profile SelectedProfile
        {
            get
            {
                string name = readSelectedName != null ? readSelectedName() : null;
                return Profiles.FirstOrDefault(p => p.Name == name) ?? Profiles.FirstOrDefault();
            }
            set
            {
                if (value != null && writeSelectedName != null)
                    writeSelectedName(value.Name);
            }
        }
    }
}
