using System;
using System.Threading;
using System.Threading.Tasks;
using ManagedInterfaces;

namespace IxroVex.VideoEditor
{
    public static partial class FFMpegHelper
    {
        /// <summary>
        /// Runs ffmpeg until it ends or the token kills it, handing each line it reports to
        /// onReport; true when it ended without error.
        /// </summary>
        public static Task<bool> RunFFMpegAsync(string argumets, Action<string> onReport, CancellationToken cancellationToken)
        {
            return Task.Run(() => new ProcessWrapper(false, argumets, cancellationToken).StartAndWait(onReport), cancellationToken);
        }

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

            public bool StartAndWait(Action<string> onReport)
            {
                process.ErrorDataReceived += (s, e) => onReport(e.Data);
                StartAndWait();
                return process.ExitCode == 0;
            }
        }
    }
}
