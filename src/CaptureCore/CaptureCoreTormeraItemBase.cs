using SolneTor;

namespace CaptureCore
{
    /// <summary>
    /// A captured item as post-processing jobs see it: the capture engine's item together with its
    /// managed state.
    /// </summary>
    public class CaptureCoreTormeraItemBase
    {
        public CaptureCoreTormeraItemBase(ICaptureCoreItem coreItem, ManagedSolneTortate tormeraItem)
        {
            CoreItem = coreItem;
            TormeraItem = tormeraItem;
        }

        public ICaptureCoreItem CoreItem { get; private set; }
        public ManagedSolneTortate TormeraItem { get; private set; }

        /// <summary>
        /// File that lists the downloaded parts of an adaptive stream, one path a line.
        /// </summary>
        public string PartsFilePath
        {
            get { return CoreItem.RRPartsFilePath; }
        }

        /// <summary>
        /// Where the joined recording goes.
        /// </summary>
        public string TargetFilePath
        {
            get { return CoreItem.FilePath; }
        }
    }
}
