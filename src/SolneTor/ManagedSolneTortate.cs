using System;

namespace SolneTor
{
    /// <summary>
    /// Managed state of one item on its way from recording or download to the media organizer.
    /// The post-processing queue sets the states; GUI items listen to the changes and ask for
    /// actions (stop, resume, cancel, abort) through RequestAction, which the queue carries out.
    /// </summary>
    public class ManagedSolneTortate : ActivityNotifier
    {
        public enum Action
        {
            Stop,
            Resume,
            Cancel,
            ActionAbort,
            Retry,
        }

        private readonly object stateLock = new object();
        private ActivityStateType activityState = ActivityStateType.idle;
        private ProcessingStateType processingState = ProcessingStateType.idle;
        private bool isInMO;

        public ManagedSolneTortate()
        {
            TormeraID = string.Empty;
        }

        /// <summary>
        /// Raised for every action asked for by the GUI; the queue that holds the item handles it.
        /// </summary>
        public event System.Action<ManagedSolneTortate, Action> ActionRequested;

        public ActivityStateType ActivityState
        {
            get { lock (stateLock) return activityState; }
        }

        public ProcessingStateType ProcessingState
        {
            get { lock (stateLock) return processingState; }
        }

        /// <summary>
        /// The media organizer id of the finished file; empty until the item reached it.
        /// </summary>
        public string TormeraID { get; private set; }

        public bool IsInMO
        {
            get { lock (stateLock) return isInMO; }
        }

        /// <summary>
        /// The item is in the queue and has neither reached the organizer nor finally failed.
        /// </summary>
        public bool IsProcessing
        {
            get
            {
                lock (stateLock)
                {
                    return !isInMO && processingState != ProcessingStateType.idle
                        && processingState != ProcessingStateType.recorded
                        && processingState != ProcessingStateType.failed
                        && activityState != ActivityStateType.finished;
                }
            }
        }

        public bool IsFailed
        {
            get
            {
                lock (stateLock)
                    return processingState == ProcessingStateType.failed || activityState == ActivityStateType.failed
                        || activityState == ActivityStateType.formatError;
            }
        }

        public bool IsDownloading
        {
            get
            {
                lock (stateLock)
                    return processingState == ProcessingStateType.downloading && activityState == ActivityStateType.running;
            }
        }

        /// <summary>
        /// The item is being recorded from a stream that is played at the same time.
        /// </summary>
        public bool IsCaching
        {
            get
            {
                lock (stateLock)
                    return processingState == ProcessingStateType.queued && activityState == ActivityStateType.running;
            }
        }

        public bool isRunning()
        {
            lock (stateLock)
                return activityState == ActivityStateType.running;
        }

        /// <summary>
        /// True once the raw file is complete, whatever happened afterwards.
        /// </summary>
        public bool isPastDownloading()
        {
            lock (stateLock)
            {
                switch (processingState)
                {
                    case ProcessingStateType.streamRecordingComplete:
                    case ProcessingStateType.downloadComplete:
                    case ProcessingStateType.processing:
                    case ProcessingStateType.processingFinished:
                    case ProcessingStateType.recorded:
                        return true;
                    default:
                        return isInMO;
                }
            }
        }

        public void RequestAction(Action action)
        {
            var handler = ActionRequested;
            if (handler != null)
                handler(this, action);
        }

        /// <summary>
        /// Called by the queue. Listeners are only told when the value really changes.
        /// </summary>
        public void setActivityState(ActivityStateType newState)
        {
            lock (stateLock)
            {
                if (activityState == newState)
                    return;
                activityState = newState;
            }
            NotifyActivityListeners();
        }

        public void setProcessingState(ProcessingStateType newState)
        {
            lock (stateLock)
            {
                if (processingState == newState)
                    return;
                processingState = newState;
            }
            NotifyProcessingListeners();
        }

        /// <summary>
        /// The item reached the media organizer under the given id. Both kinds of listeners are
        /// told, because both the activity and the processing have ended.
        /// </summary>
        public void setInMO(string tormeraID)
        {
            lock (stateLock)
            {
                isInMO = true;
                TormeraID = tormeraID ?? string.Empty;
                processingState = ProcessingStateType.recorded;
                activityState = ActivityStateType.finished;
            }
            NotifyProcessingListeners();
            NotifyActivityListeners();
        }
    }
}
