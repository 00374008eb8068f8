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

        public ProfileGroup(List<Profile> profiles, System.Func<string> readSelectedName)
        {
            Profiles = profiles;
            this.readSelectedName = readSelectedName;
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
        }
    }
}
