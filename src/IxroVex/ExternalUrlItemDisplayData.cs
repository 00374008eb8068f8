/*
 * Display item for a played external URL: one name serves as both player label and title, and the
 * item is flagged as TV video.
 */
using SolneTor;

#nullable enable

namespace IxroVex
{
    public class ExternalUrlItemDisplayData : ItemDisplayData
    {
        public ExternalUrlItemDisplayData(string displayName)
        {
            PlayerDisplayName
                = Title
                = displayName;

            IsTV = true;

            IsVideo = true;
        }
    }
}
