using System;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Counts what the running recording job downloads and finishes, against the job limit of
    /// its data model, and raises LimitReached once when the limit is passed.
    /// </summary>
    public class JobLimitBusinessLogicCSS
    {
        private readonly JobLimitDataModel dataModel;
        private bool limitReported;

        public JobLimitBusinessLogicCSS(JobLimitDataModel dataModel)
        {
            this.dataModel = dataModel;
        }

        public event Action LimitReached;

        public JobLimitDataModel DataModel { get { return dataModel; } }

        public void AddDownloadedBytes(long bytes)
        {
            if (!dataModel.IsJobRunning)
            {
                return;
            }
            dataModel.RecordedBytes += bytes;
            checkLimit();
        }

        public void AddFinishedTrack()
        {
            if (!dataModel.IsJobRunning)
            {
                return;
            }
            dataModel.RecordedTracks++;
            checkLimit();
        }

        /// <summary>
        /// Also covers the time limit; called on each update.
        /// </summary>
        public bool checkLimit()
        {
            if (!dataModel.IsJobRunning)
            {
                limitReported = false;
                return false;
            }
            if (dataModel.IsLimitReached && !limitReported)
            {
                limitReported = true;
                LimitReached?.Invoke();
            }
            return dataModel.IsLimitReached;
        }
    }
}
