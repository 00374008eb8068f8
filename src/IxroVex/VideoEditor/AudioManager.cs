/*
 * Builds the waveform data for the video editor's audio chart by extracting sound for time
 * intervals of the loaded file. The TimeIntervalHelper base works with AudioItem objects through
 * these overrides. Pass accepts intervals shorter than 900, CreateNewItem and MergeItems make and
 * join items, RunAsync fills an item with samples, and OnItemsChanged publishes the list to the
 * view model.
 */
using log4net;
using NAudio.Wave;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static IxroVex.VideoEditor.VideoEditorVm;

namespace IxroVex.VideoEditor
{
    class AudioManager : TimeIntervalHelper<AudioItem>
    {
        const int sampleRate = 2000;

        int fileIndex;

        public static ILog Logger
        {
            get { return VideoEditorBusinessLogic.Logger; }
        }

        public AudioManager(VideoEditorBusinessLogic businessLogic) : base(businessLogic)
        {
        }

        public VideoEditorVm.AudioData Vm
        {
            get { return businessLogic.Vm.Audio; }
        }

        protected override bool Pass(TimeInterval timeInterval)
        {
            return timeInterval.Length < 900;
        }

        protected override AudioItem CreateNewItem(TimeInterval timeInterval)
        {
            return new AudioItem(timeInterval, 0.0005);
        }

        protected override AudioItem MergeItems(AudioItem item1, AudioItem item2)
        {
            // Assumes item1 comes before item2: the merged span runs from item1's start to item2's
            // end, and samples are appended in that order.
            var item = new AudioItem(new TimeInterval(item1.TimeInterval.Start, item2.TimeInterval.End), 0.0005);

            // Sound chart.
            item.Values = item1.Values.Concat(item2.Values).ToArray();
            
            return item;
        }

        protected override async Task RunAsync(TimeInterval timeInterval, AudioItem item, CancellationToken cancellationToken)
        {
            var interval = ToString(timeInterval);
            Logger.Info("Extracting the audio layer for interval " + interval);

            // The counter gives each extraction a distinct file name, even for a repeated
            // interval.
            fileIndex++;
            var currentFileIndex = fileIndex;

            item.IsLoading = true;

            var swl = System.Diagnostics.Stopwatch.StartNew();
            var audioFile = System.IO.Path.Combine(businessLogic.CurrentSessionFolder, string.Format("audio {0} {1:000}.wav", interval, currentFileIndex));

            // ffmpeg reads the source's first audio stream from the interval start for its length,
            // downmixes to mono at 2000 Hz and writes WAV; -n refuses to overwrite an existing
            // file.
            await FFMpegHelper.RunFFMpegAsync(string.Format("-ss {0} -t {1} -i \"{2}\" -n -threads 8 -map 0:a:0 -ac 1 -ar {3} -f wav \"{4}\"",
                FFMpegHelper.ToString(timeInterval.Start),
                FFMpegHelper.ToString(timeInterval.Length),
                businessLogic.Vm.FilePath,
                sampleRate,
                audioFile
            ), cancellationToken);
            Logger.Info(String.Format("Audio layer extracted in {0:0.00} s", swl.Elapsed.TotalSeconds));
            // Cancellation is checked only after ffmpeg finishes; a cancelled run throws here,
            // before the file is read.
            cancellationToken.ThrowIfCancellationRequested();

            swl.Restart();
            using (var reader = new MediaFoundationReader(audioFile))
            using (var pcmStream = WaveFormatConversionStream.CreatePcmStream(reader))
            {
                var buffer = new byte[pcmStream.Length];
                int bytesRead = await pcmStream.ReadAsync(buffer, 0, buffer.Length);

                if (bytesRead > 0)
                {
                    // Bytes are reinterpreted as 16-bit samples, two bytes each, so 4000 bytes
                    // give 2000 values; an empty read leaves Values unchanged.
                    var shortBuffer = new short[bytesRead / 2];
                    System.Buffer.BlockCopy(buffer, 0, shortBuffer, 0, bytesRead);
                    item.Values = shortBuffer;
                }
            }

            Console.WriteLine(string.Format("Creating chart files took {0:0.00} s", swl.Elapsed.TotalSeconds));
            item.IsLoading = false;
        }

        protected override void OnItemsChanged()
        {
            Vm.AudioItems = Items;
        }

        static string ToString(TimeInterval timeInterval)
        {
            return string.Format("[{0} - {1}]", timeInterval.Start, timeInterval.End);
        }
    }
}
