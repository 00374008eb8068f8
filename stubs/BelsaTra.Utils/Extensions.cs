// Replaces the extension methods of the maker's BelsaTra.Utils library that the code calls:
// string.format(args), IEnumerable.ForEach/Foreach, IEnumerable.NotNull, string.GetFinalPath().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelsaTra.Utils
{
    public static class Extensions
    {
        /// <summary>String.Format with the string as the format.</summary>
        public static string format(this string format, params object[] args)
        {
            if (format == null)
                return null;
            return string.Format(format, args ?? new object[0]);
        }

        /// <summary>Runs the action for every item (on a copy, so the action may change the source).</summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null || action == null)
                return;
            foreach (var item in source.ToList())
                action(item);
        }

        public static void Foreach<T>(this IEnumerable<T> source, Action<T> action)
        {
            ForEach(source, action);
        }

        /// <summary>The items that are not null.</summary>
        public static IEnumerable<T> NotNull<T>(this IEnumerable<T> source) where T : class
        {
            return source == null ? Enumerable.Empty<T>() : source.Where(item => item != null);
        }

        /// <summary>
        /// The absolute, normalised path ("..", "." and doubled separators resolved) with each existing part
        /// in the spelling the file system has it; parts that do not exist are kept as written.
        /// </summary>
        public static string GetFinalPath(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            string full = Path.GetFullPath(path);
            try
            {
                string root = Path.GetPathRoot(full);
                string current = root;
                string rest = full.Substring(root.Length);
                foreach (var part in rest.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string name = part;
                    // only file systems that ignore case (Windows) have another spelling of the same name
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT && Directory.Exists(current))
                    {
                        var names = Directory.EnumerateFileSystemEntries(current).Select(Path.GetFileName).ToList();
                        if (!names.Contains(part))
                        {
                            string other = names.FirstOrDefault(n => string.Equals(n, part, StringComparison.OrdinalIgnoreCase));
                            if (other != null)
                                name = other;
                        }
                    }
                    current = Path.Combine(current, name);
                }
                return current;
            }
            catch (Exception)
            {
                return full;
            }
        }
    }
}
