using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaTra.Utils;

namespace CaptureCore
{
    /// <summary>
    /// Joins the parts listed in an item's parts file with ffmpeg's concat (no re-encoding) into
    /// the item's file. Progress counts the parts checked before ffmpeg runs and ends at 100.
    /// </summary>
    public class AdaptiveStreamingJoiner : IAdaptiveStreamingJoiner
    {
        private readonly object joinLock = new object();
        private CancellationTokenSource cancellation;
        private Task joinTask;
        private int progress;
        private AdaptiveStreamingJoinResult result;

        public bool startJoin(CaptureCoreTormeraItemBase item)
        {
            lock (joinLock)
            {
                if (joinTask != null && !joinTask.IsCompleted)
                {
                    return false;
                }

                if (item == null || string.IsNullOrEmpty(item.PartsFilePath) || !File.Exists(item.PartsFilePath) || string.IsNullOrEmpty(item.TargetFilePath))
                {
                    result = new AdaptiveStreamingJoinResult(false, string.Empty);
                    return false;
                }

                progress = 0;
                result = null;
                cancellation = new CancellationTokenSource();
                var token = cancellation.Token;
                joinTask = Task.Run(() => join(item.PartsFilePath, item.TargetFilePath, token));
                return true;
            }
        }

        public void stopCurrentJoin()
        {
            lock (joinLock)
            {
                if (cancellation != null)
                {
                    cancellation.Cancel();
                }
            }
        }

        public bool isCurrentJoinReady()
        {
            lock (joinLock)
            {
                return result != null;
            }
        }

        public int getJoinProgress()
        {
            lock (joinLock)
            {
                return progress;
            }
        }

        public AdaptiveStreamingJoinResult getCurrentJoinResult()
        {
            lock (joinLock)
            {
                return result ?? new AdaptiveStreamingJoinResult(false, string.Empty);
            }
        }

        private void join(string partsFile, string target, CancellationToken token)
        {
            var success = false;
            string listFile = null;
            try
            {
                var parts = File.ReadAllLines(partsFile).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
                var existing = new List<string>();
                for (int i = 0; i < parts.Count; i++)
                {
                    token.ThrowIfCancellationRequested();
                    if (File.Exists(parts[i]))
                    {
                        existing.Add(parts[i]);
                    }

                    setProgress((i + 1) * 50 / Math.Max(1, parts.Count));
                }

                if (existing.Count > 0)
                {
                    listFile = Path.GetTempFileName();
                    File.WriteAllLines(listFile, existing.Select(f => "file '" + f.Replace("'", "'\\''") + "'"));
                    var args = string.Format("-y -f concat -safe 0 -i \"{0}\" -c copy \"{1}\"", listFile, target);
                    IxroVex.VideoEditor.FFMpegHelper.RunFFMpegAsync(args, token).Wait();
                    success = !token.IsCancellationRequested && File.Exists(target);
                }
                else
                {
                    Logger.Instance().WriteLog(LogLevels.logWARN, "AdaptiveStreamingJoiner: no part found in " + partsFile);
                }
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, "AdaptiveStreamingJoiner: " + e.Message);
            }
            finally
            {
                if (listFile != null)
                {
                    try { File.Delete(listFile); } catch (Exception) { }
                }
            }

            lock (joinLock)
            {
                progress = 100;
                result = new AdaptiveStreamingJoinResult(success, success ? target : string.Empty);
            }
        }

        private void setProgress(int value)
        {
            lock (joinLock)
            {
                progress = value;
            }
        }
    }
}
