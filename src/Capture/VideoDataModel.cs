using System;
using System.Collections.Generic;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace Capture
{
    /// <summary>
    /// The video data model the capture manager creates: the video sessions, the recorded videos,
    /// the download queue and the scripts from the server's capture-session data.
    /// </summary>
    public class VideoDataModel : ICaptureVideoDataModel
    {
        /// <summary>
        /// Less RAM than this asks the user before a video recording starts.
        /// </summary>
        public const long MinRAMLimitInBytes = 2L * 1024 * 1024 * 1024;

        private readonly CaptureDataModel owner;
        private readonly CapturedItemsList items = new CapturedItemsList();
        private readonly CaptureStatusDataModel status = new CaptureStatusDataModel();
        private string tvBrowserScripts = string.Empty;
        private string checkVideoPageScripts = string.Empty;

        public VideoDataModel(CaptureDataModel captureDataModel, ICaptureVideoConfig config)
            : base(captureDataModel)
        {
            owner = captureDataModel;
            Config = config;
            StatusDataModel = status;
            VideoRecording = new VideoRecordingBase();
            SiteHints = new SiteHintHelper(this);
            QueuedMode = new QueuedRecordingMode(SiteHints, queued => owner.RecordQueuedItem(queued));
            IsFeatureEnabled = true;
        }

        public SiteHintHelper SiteHints { get; private set; }

        #region items

        public List<CapturedItem> AllItems
        {
            get { return items.All; }
        }

        public void AddItem(CapturedItem item)
        {
            items.Add(item);
            ApplyCurrentFilters();
        }

        public void RemoveItem(CapturedItem item)
        {
            items.Remove(item);
            ApplyCurrentFilters();
        }

        public void FilterItem(CapturedItem item)
        {
            items.FilterAway(item);
            ApplyCurrentFilters();
        }

        public override void ApplyCurrentFilters()
        {
            UIDispatcher.BeginInvoke(() =>
            {
                var visible = items.Visible;
                FilteredItems.Clear();
                foreach (var item in visible)
                {
                    FilteredItems.Add(item);
                }

                HasVisibleItems = FilteredItems.Count > 0;
                status.Update(items.All);
            });
        }

        public override void SetFilterText(string filterText)
        {
            items.FilterText = filterText;
            ApplyCurrentFilters();
        }

        #endregion

        #region scripts and checks

        public override string GetTVBrowserScripts()
        {
            return tvBrowserScripts;
        }

        public override string GetCheckVideoPageScripts()
        {
            return checkVideoPageScripts;
        }

        /// <summary>
        /// True when no video session records now. The checks of the computer (battery, RAM,
        /// incompatible applications) run when the session starts.
        /// </summary>
        public override bool CanStartRecording()
        {
            return ActiveSession == null || !ActiveSession.IsStarted;
        }

        #endregion

        #region operations

        public override void StartOperations()
        {
            owner.OpenedSourceInfo.Activate();
        }

        public override void StopOperations()
        {
            if (QueuedMode != null)
            {
                QueuedMode.Stop();
            }

            StopAll();
        }

        public override void Cleanup()
        {
            StopOperations();
            items.Clear();
            ApplyCurrentFilters();
        }

        public override void StopAll()
        {
            StopCaptureSession();
        }

        public override string getReportProblemUrl()
        {
            return owner.GetReportProblemUrl(ActiveSession != null ? ActiveSession.CurrentSessionInfo : LastCaptureSession);
        }

        /// <summary>
        /// Takes the video methods and sites of the server's capture-session data, and the
        /// scripts for the TV browser and the login check.
        /// </summary>
        public void ApplyServerData(Server_CaptureSessionsData data, string tvBrowserScripts, string checkVideoPageScripts)
        {
            this.tvBrowserScripts = tvBrowserScripts ?? string.Empty;
            this.checkVideoPageScripts = checkVideoPageScripts ?? string.Empty;
            setSessionInformations(data);
            setLastSelectedSession();
        }

        #endregion
    }
}
