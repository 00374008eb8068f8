/*
 * Tracks the videos detected during a pick session in CapturedItems, newest first, and moves State
 * through Init, Detecting, ItemsAvailable and Picked as the session starts, items appear or
 * vanish, and the user picks one. Stream created and removed callbacks are queued onto
 * UIDispatcher, so the collection, PerformanceInfo and State change there in callback order.
 * Picking hands the item to the data model's save action.
 */
using System.Collections.ObjectModel;
using BelsaTra.Utils;

namespace Capture
{
    /// <summary>
    /// Pick-video session: the engine lists the videos it detects, and only the ones the user
    /// picks are downloaded.
    /// </summary>
    public class PickVideoSession : IPickVideoSession
    {
        public PickVideoSession(ICaptureDataModel dataModel)
            : base(dataModel)
        {
            CapturedItems = new ObservableCollection<CapturedItem>();
        }

        public override double DefaultWidth
        {
            get { return 400; }
        }

        public override bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            // Clears the previous session before the base starts a new one, so State begins at
            // Init with no leftover items.
            resetSession();
            State = PickVideoSessionState.Init;
            return base.startCaptureSession(sessionInfo, runConfigurationWizard);
        }

        public override void sessionStarted()
        {
            base.sessionStarted();
            // Set only after the base has finished its own start handling.
            State = PickVideoSessionState.Detecting;
        }

        public override void sessionFinished()
        {
            base.sessionFinished();
            State = PickVideoSessionState.Init;
        }

        /// <summary>
        /// Downloads the picked item. Returns false when the item cannot be saved.
        /// </summary>
        public bool PickItem(CapturedItem item)
        {
            if (item == null || !item.CanSave)
            {
                return false;
            }

            // State becomes Picked only when the data model accepts the save; a refused save
            // leaves State unchanged.
            if (DataModel.DoActionForCaptureItem(item, CapturedItemAction.Save))
            {
                State = PickVideoSessionState.Picked;
                return true;
            }

            return false;
        }

        public override void OnStreamCreated(CapturedItem item)
        {
            base.OnStreamCreated(item);
            UIDispatcher.BeginInvoke(() => addItem(item));
        }

        public override void OnStreamRemoved(CapturedItem item)
        {
            base.OnStreamRemoved(item);
            UIDispatcher.BeginInvoke(() => removeItem(item));
        }

        private void addItem(CapturedItem item)
        {
            if (!CapturedItems.Contains(item))
            {
                // The newest video is shown in front.
                CapturedItems.Insert(0, item);
            }

            // PerformanceInfo follows the most recently added item.
            PerformanceInfo = item.CoreItem;
            // A pick already made is kept; in any other state a new item switches State to
            // ItemsAvailable.
            if (State != PickVideoSessionState.Picked)
            {
                State = PickVideoSessionState.ItemsAvailable;
            }

            UpdateProps();
        }

        private void removeItem(CapturedItem item)
        {
            CapturedItems.Remove(item);
            if (PerformanceInfo == item.CoreItem)
            {
                // When the shown item goes, the front item, the newest still listed, takes its
                // place, or null when the list is empty.
                PerformanceInfo = CapturedItems.Count > 0 ? CapturedItems[0].CoreItem : null;
            }

            // With nothing left and the session still started, State drops back to Detecting, even
            // after a pick.
            if (CapturedItems.Count == 0 && IsStarted)
            {
                State = PickVideoSessionState.Detecting;
            }

            UpdateProps();
        }
    }
}
