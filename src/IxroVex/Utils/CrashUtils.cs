/*
 * Finds the most recently written file in the setup subfolder of the given profile folder whose
 * name matches Log_ice*.*, by ordering on LastWriteTime.
 */
using System.Linq;
using System.IO;

namespace IxroVex.Utils
{
    public class CrashUtils
    {
        public static string GetPathOfLatestIceLog(string userProfileFolder)
        {
            var list = System.IO.Directory.EnumerateFiles(Path.Combine(userProfileFolder, "setup"), "Log_ice*.*")
                .Select(f => { return new { f, fi = new FileInfo(f) }; })
                .OrderByDescending(a => a.fi.LastWriteTime)
                .Select(a => a.f);

            // First throws InvalidOperationException when no file matches.
            return list.First();
        }
    }
}
