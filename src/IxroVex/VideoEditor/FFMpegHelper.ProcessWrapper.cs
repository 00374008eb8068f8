using System.Threading;
using ManagedInterfaces;

namespace IxroVex.VideoEditor
{
    public static partial class FFMpegHelper
    {
        private partial class ProcessWrapper
        {
            /// <summary>
            /// An ffmpeg run that reports its progress over the given interval to the progress
            /// item (see Process_ErrorDataReceived); it is not cancelled by a token.
            /// </summary>
            public ProcessWrapper(bool ffprobe, string args, IMoProgressItem progress, TimeInterval timeInterval)
                : this(ffprobe, args, CancellationToken.None)
            {
                this.progress = progress;
                this.timeInterval = timeInterval;
            }
        }
    }
}
