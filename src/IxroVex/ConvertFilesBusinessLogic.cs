/*
 * Declares an abstract entry point for adding media files, as objects or paths, for conversion,
 * reached through a static Instance that a subclass sets.
 */
namespace IxroVex
{
    using MediaManager.Model;
    using System.Collections.Generic;

    public abstract class ConvertFilesBusinessLogic
    {
        public abstract bool addFilesForConvertOrReconvert(IEnumerable<MediaFile> files);
        public abstract bool addFilesForConvert(IEnumerable<string> files);

        public static ConvertFilesBusinessLogic Instance { get; protected set; }
    }
}
