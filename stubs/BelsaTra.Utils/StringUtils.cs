// Replaces BelsaTra.Utils.StringUtils of the maker's BelsaTra.Utils library.
using System.IO;
using System.Linq;
using System.Text;

namespace BelsaTra.Utils
{
    public static class StringUtils
    {
        private const int MaxFileNameLength = 120;

        /// <summary>
        /// Turns any text (e.g. an image URL) into a valid file name: characters a file name cannot hold
        /// become '_'; an overlong name is cut and made unique by the MD5 of the whole text.
        /// </summary>
        public static string getValidFileName(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "_";
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { ':', '/', '\\', '?', '*', '"', '<', '>', '|', '&', '=' }).ToArray();
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
                sb.Append(invalid.Contains(c) || char.IsControl(c) ? '_' : c);
            string name = sb.ToString().Trim().TrimEnd('.');
            if (name.Length == 0)
                name = "_";
            if (name.Length > MaxFileNameLength)
            {
                string ext = Path.GetExtension(name);
                if (ext.Length > 10)
                    ext = string.Empty;
                name = name.Substring(0, MaxFileNameLength - 33 - ext.Length) + "_" + GenUtils.CalculateMD5Hash(text) + ext;
            }
            return name;
        }
    }
}
