// Replaces BelsaTra.Utils.GenUtils of the maker's BelsaTra.Utils library: general helpers (program and data folders,
// product generation, folder copy, MD5 text hash, file extension).
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace BelsaTra.Utils
{
    public static class GenUtils
    {
        private static string localAppDataRoot;
        private static string tormeraAppGeneration;

        /// <summary>
        /// The program's own folder under the user's local app data (&lt;LocalAppData&gt;/BelsaTra/Tormera);
        /// may be set (tests, portable installs).
        /// </summary>
        public static string LocalAppDataRoot
        {
            get
            {
                if (string.IsNullOrEmpty(localAppDataRoot))
                    localAppDataRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BelsaTra", "Tormera");
                return localAppDataRoot;
            }
            set { localAppDataRoot = value; }
        }

        /// <summary>The sub folder of the program's local app data folder, created when missing.</summary>
        public static string GetLocalAppDataFolder(string subFolder)
        {
            string path = string.IsNullOrEmpty(subFolder) ? LocalAppDataRoot : Path.Combine(LocalAppDataRoot, subFolder);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>The folder the program runs from.</summary>
        public static string GetAppDir()
        {
            var entry = Assembly.GetEntryAssembly();
            string dir = entry != null ? Path.GetDirectoryName(entry.Location) : null;
            if (string.IsNullOrEmpty(dir))
                dir = AppDomain.CurrentDomain.BaseDirectory;
            return dir;
        }

        /// <summary>
        /// A path in a special folder: the folder itself, or the given relative path in it. With createFolder
        /// the folder (of the file) is created when missing.
        /// </summary>
        public static string GetSpecialFolder(Environment.SpecialFolder folder, bool createFolder, string relativePath)
        {
            string baseDir = Environment.GetFolderPath(folder);
            string path = string.IsNullOrEmpty(relativePath) ? baseDir : Path.Combine(baseDir, relativePath);
            if (createFolder)
            {
                string dir = string.IsNullOrEmpty(relativePath) || !Path.HasExtension(relativePath) ? path : Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
            }
            return path;
        }

        /// <summary>
        /// The product generation ("2022", ...), the major number of the program's version when it is a year;
        /// a build without a product year is a trunk (developer) build, generation "2099". May be set.
        /// </summary>
        public static string TormeraAppGeneration
        {
            get
            {
                if (string.IsNullOrEmpty(tormeraAppGeneration))
                {
                    var entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                    int major = entry.GetName().Version.Major;
                    tormeraAppGeneration = major >= 2000 && major < 2100 ? major.ToString() : TrunkGeneration;
                }
                return tormeraAppGeneration;
            }
            set { tormeraAppGeneration = value; }
        }

        public const string TrunkGeneration = "2099";

        public static string GetTormeraAppGeneration()
        {
            return TormeraAppGeneration;
        }

        /// <summary>True for a trunk (developer) build.</summary>
        public static bool IsTrunk
        {
            get { return TormeraAppGeneration == TrunkGeneration; }
        }

        /// <summary>Copies a folder with all its sub folders; files already copied (same size and time) are skipped.</summary>
        public static void XCopy(string sourceFolder, string destinationFolder)
        {
            XCopy(sourceFolder, destinationFolder, CancellationToken.None);
        }

        public static void XCopy(string sourceFolder, string destinationFolder, CancellationToken ct)
        {
            if (!Directory.Exists(sourceFolder))
                throw new DirectoryNotFoundException(sourceFolder);
            Directory.CreateDirectory(destinationFolder);
            foreach (string file in Directory.GetFiles(sourceFolder))
            {
                if (ct.IsCancellationRequested)
                    return;
                string target = Path.Combine(destinationFolder, Path.GetFileName(file));
                var src = new FileInfo(file);
                var dst = new FileInfo(target);
                if (dst.Exists && dst.Length == src.Length && dst.LastWriteTimeUtc == src.LastWriteTimeUtc)
                    continue;
                File.Copy(file, target, true);
                File.SetLastWriteTimeUtc(target, src.LastWriteTimeUtc);
            }
            foreach (string dir in Directory.GetDirectories(sourceFolder))
            {
                if (ct.IsCancellationRequested)
                    return;
                XCopy(dir, Path.Combine(destinationFolder, Path.GetFileName(dir)), ct);
            }
        }

        /// <summary>MD5 of the UTF-8 text as 32 hex digits.</summary>
        public static string CalculateMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>"C:\a\b.mp3" -> "mp3"; "" when the path has no extension.</summary>
        public static string FileExtensionWithoutDot(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            string ext = Path.GetExtension(path);
            return string.IsNullOrEmpty(ext) ? string.Empty : ext.TrimStart('.');
        }
    }
}
