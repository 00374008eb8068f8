/*
 * Describes display modes and a named display's list of them. HasSameSize compares only width and
 * height, so modes that differ only in bpp or fps still match, and a null argument gives false.
 */
using System.Collections.Generic;

namespace Capture
{
    public class DisplayResolution
    {
        public int Id { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Bpp { get; set; }
        public int Fps { get; set; }

        public bool HasSameSize(DisplayResolution that)
        {
            if (that == null)
            {
                return false;
            }
            return this.Width == that.Width && this.Height == that.Height;
        }

        public double GetAspectRatio()
        {
            // Uses double division, so 1920x1080 gives 1.777…; a Height of 0 gives infinity or NaN
            // instead of throwing.
            return (double) this.Width / (double) this.Height;
        }
    }

    public class DisplayResolutions
    {
        public string DisplayName { get; set; }

        public int CurrentResolutionId { get; set; }

        public List<DisplayResolution> AvailableResolutions { get; set; }
    }
}
