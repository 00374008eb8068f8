using System.Collections.Generic;

namespace ManagedInterfaces
{
    /// <summary>
    /// A file and the paths of the files in the collection that duplicate it. The caller sets
    /// FilePath; the music organizer fills DuplicatePaths.
    /// </summary>
    public class DuplicateFilesPathsInfo
    {
        public DuplicateFilesPathsInfo()
        {
            DuplicatePaths = new List<string>();
        }

        public DuplicateFilesPathsInfo(string filePath)
            : this()
        {
            FilePath = filePath;
        }

        public string FilePath { get; set; }

        public List<string> DuplicatePaths { get; private set; }
    }
}
