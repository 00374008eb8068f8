using System;
using System.IO;
using BelsaTra.Utils;
using RippingEngine;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// The ripping thread the program creates for a stream. Its engine side (connection, stream
    /// buffer, sequence search, silence detection, raw cut) is the ripping engine's stream
    /// session; the engine's track announcer reports the track events of the stream, which go
    /// the same way the server's events go (RipperManager on the UI thread).
    /// </summary>
    public class RadioRippingThread : RippingThread
    {
        private readonly StreamSession session;
        private TrackAnnouncer announcer;
        private readonly string recordingJobComment;

        public RadioRippingThread(RTBusinessLogic bl, RTStreamItem streamItem, RippingMode mode, bool listen, string recordingJobComment)
            : base(bl, streamItem, mode, listen)
        {
            this.recordingJobComment = recordingJobComment;
            RecordingJobComment = recordingJobComment;
            session = new StreamSession(streamItem.StreamUID, streamItem.Bitrate);
            StartMode = mode;
        }

        public RippingMode StartMode { get; private set; }
        public StreamSession Session { get { return session; } }

        /// <summary>Starts the thread's loop (connect, then rip).</summary>
        public void Start()
        {
            startRipping(StartMode);
        }

        public void SetPaused(bool paused)
        {
            session.IsPaused = paused;
        }

        public void SetVolume(int volumePercent, bool muted)
        {
            session.Volume = volumePercent;
            session.IsMuted = muted;
        }

        public override void destroyRippingItem()
        {
            stopStreamConnection();
        }

        protected override ReadDataResult readData()
        {
            int bytes = session.Read();
            if (bytes < 0)
            {
                OnConnectionError();
                return ReadDataResult.error_try_reconnect;
            }
            if (bytes > 0)
            {
                increaseDownloaded(bytes);
            }
            return ReadDataResult.success;
        }

        protected override void onRippingThreadClosed()
        {
            stopStreamConnection();
        }

        protected override bool isStreamConnected()
        {
            return session.IsConnected;
        }

        protected override void stopStreamConnection()
        {
            announcer?.Stop();
            session.Disconnect();
        }

        protected override string createTormeraId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The stream is set up: the engine starts reporting the station's track changes.
        /// </summary>
        protected override int initStream()
        {
            m_uiBuffersize = (uint)Math.Max(1, StreamItem.Bitrate * 1000 / 8);
            m_uiBuffersizePlay = m_uiBuffersize;
            if (announcer == null)
            {
                announcer = new TrackAnnouncer(session, nowPlaying, reportEngineEvent);
            }
            announcer.Start();
            return 0;
        }

        /// <summary>
        /// What the station plays now, as the station rows from the server say.
        /// </summary>
        private Tuple<string, string, int> nowPlaying()
        {
            var row = FirstGUIServerItem;
            if (row == null)
            {
                return null;
            }
            return Tuple.Create(row.ArtistName, row.TitleName, row.Age);
        }

        private void reportEngineEvent(jData.events.TormeraAPIEventBase ev)
        {
            var begin = ev as jData.events.TrackBeginBase;
            if (begin != null && begin.positionBegin != null)
            {
                // The stream's title changed: the engine reports the new tag and where it came.
                string tag = begin.trackTags != null ? begin.trackTags.artist + " - " + begin.trackTags.title : string.Empty;
                rtbl.ReportBroadcastTagChanged(StreamUID, tag, new AutoRip.Broadcast_TrackPosition(begin.positionBegin.characteristicSequence, 0, session.TotalBytes));
            }
            UIDispatcher.BeginInvoke(() =>
            {
                var manager = rtbl.RipManager;
                if (manager == null)
                {
                    return;
                }
                if (ev is jData.events.TrackBeginBase)
                {
                    manager.HandleTrackBeginEvent((jData.events.TrackBeginBase)ev);
                }
                else if (ev is jData.events.TrackEndBase)
                {
                    manager.HandleTrackEndEvent((jData.events.TrackEndBase)ev);
                }
                else if (ev is jData.events.TrackBaseRealignment)
                {
                    manager.HandleTCREvent((jData.events.TrackBaseRealignment)ev);
                }
            });
        }

        protected override bool createConnection(string mirrorUrl, out string icyHeader, out string errorHttpStatus)
        {
            return session.Connect(mirrorUrl, out icyHeader, out errorHttpStatus);
        }

        protected override bool registerStreamACListeners(bool register2StreamCreation)
        {
            return session.IsConnected;
        }

        protected override int getRippingStreamLeftBlocksCount()
        {
            return 0;
        }

        protected override int getRippingStreamRightBlocksCount()
        {
            return 0;
        }

        protected override int getStreamBufferUsedBuffer()
        {
            return (int)Math.Min(int.MaxValue, session.TotalBytes);
        }

        /// <summary>The engine keeps the whole stream, so its buffer never runs full.</summary>
        protected override bool FP_checkIfBufferIsFull()
        {
            return false;
        }

        /// <summary>Reads the buffer up to the offset; the count read is the bytes so far.</summary>
        protected override int FP_readBuffer(int iOffsetPos)
        {
            if (!session.IsConnected)
            {
                return -1;
            }
            return (int)Math.Min(int.MaxValue, session.TotalBytes);
        }

        protected override void destroyRipStreamAndCloseConnection()
        {
            stopStreamConnection();
        }

        /// <summary>
        /// The engine finds the silence at the marked position itself; null when there is no
        /// marked sequence there.
        /// </summary>
        protected override SilenceDetectionInfo doSilenceDetection(long posIndex, bool begin)
        {
            var seq = session.SequenceAt(posIndex);
            if (seq == null || session.FindSequence(seq) != posIndex)
            {
                return null;
            }
            uint used = (uint)Math.Min(uint.MaxValue, m_iTotalDownload);
            return new SilenceDetectionInfo
            {
                sequence = seq,
                silenceQualityThresholdLevel = 50,
                ui1 = (uint)posIndex,
                ui2 = (uint)posIndex,
                usedBuffer = used
            };
        }

        protected override int FindFingerPrintPosition(string characteristicSequenceBase64)
        {
            long pos = session.FindSequence(characteristicSequenceBase64);
            return pos < 0 ? -1 : (int)Math.Min(int.MaxValue, pos);
        }

        protected override string getOutputFilePath(string trackName, int streamId)
        {
            string name = string.IsNullOrWhiteSpace(trackName) || trackName == "-" ? "track" : trackName;
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            string folder = Path.Combine(GenUtils.GetLocalAppDataFolder("AudioCutterCore"), "Radio", streamId.ToString());
            return Path.Combine(folder, name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + getFileExtension());
        }

        /// <summary>
        /// Cuts [begin, end) into the file; the engine reports the finished cut to the thread
        /// with the track cut message.
        /// </summary>
        protected override string cutTrack(long beginPosition, long endPosition, string filePath)
        {
            string guid = session.CutTrack(beginPosition, endPosition, filePath);
            if (!string.IsNullOrEmpty(guid))
            {
                postThreadMessage(MSG.CRPT_MSG_TRACK_CUT, 0, new CutRawTrackParams
                {
                    guid = guid,
                    filePath = filePath,
                    trackBegin = beginPosition,
                    trackEnd = endPosition,
                    trackLengthMilliseconds = session.DurationMilliseconds(beginPosition, endPosition)
                });
            }
            return guid;
        }

        protected override bool restartACStreamIfAlreadyRunning()
        {
            return session.IsConnected;
        }
    }
}
