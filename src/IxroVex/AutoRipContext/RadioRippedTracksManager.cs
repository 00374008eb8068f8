using System.Collections.Generic;
using RippingEngine;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// The ripped tracks manager the program creates. Fingerprint cutting and the final cut are
    /// done by the ripping engine: a fingerprint cut finishes at the manager's next check with
    /// the raw cut's positions; the final cut keeps the realigned byte range of the file.
    /// </summary>
    public class RadioRippedTracksManager : RippedTracksManager
    {
        private readonly List<CutTrackInfo> fpCutting = new List<CutTrackInfo>();

        public RadioRippedTracksManager(RTBusinessLogic rtbl)
            : base(rtbl)
        {
            Instance = this;
        }

        protected override void startFpCuting(CutTrackInfo cutInfo)
        {
            lock (fpCutting)
            {
                fpCutting.Add(cutInfo);
            }
        }

        protected override void checkAllFpCutingTasks()
        {
            List<CutTrackInfo> done;
            lock (fpCutting)
            {
                done = new List<CutTrackInfo>(fpCutting);
                fpCutting.Clear();
            }
            foreach (var t in done)
            {
                if (StreamSession.IsDamaged(t.Data.rippedFilePath))
                {
                    onFpCutFailed(t);
                }
                else
                {
                    onFpCutSucceeded(t, 0, 0, t.beginPos, t.endPos);
                }
            }
        }

        protected override List<CutTrackInfo> cancelAllFpCutingTasks()
        {
            lock (fpCutting)
            {
                var list = new List<CutTrackInfo>(fpCutting);
                fpCutting.Clear();
                return list;
            }
        }

        protected override void destroy()
        {
            lock (fpCutting)
            {
                fpCutting.Clear();
            }
            if (Instance == this)
            {
                Instance = null;
            }
        }

        protected override bool cutFinalTrack(string filePath, RippedFileData _rippedFileData)
        {
            return StreamSession.CutFile(filePath, _rippedFileData.beginTrack_, _rippedFileData.endTrack_);
        }

        protected override bool isDamagedMP3(string filePath)
        {
            return StreamSession.IsDamaged(filePath);
        }
    }
}
