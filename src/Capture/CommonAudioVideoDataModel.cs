/*
 * Holds the capture state that does not depend on the UI: it starts and stops capture sessions
 * through subclass hooks, keeps the captured items with a filtered, bindable view of them, and
 * tracks the last selected site or method. StartCaptureSession keeps an equal active session
 * running; otherwise it calls StopAll and asks GetCaptureSession for a session of the requested
 * method. Every change to the item list goes through ApplyCurrentFilters, which rebuilds
 * FilteredItems and the status on the UI dispatcher. setSessionInformations loads server data in a
 * fixed order: first default help text, then server text over it, then a rebuilt site list, which
 * FindSite and setLastSelectedSession() later search.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BelsaTra.Utils;
using System.Linq;

namespace Capture
{
    /// <summary>
    /// The base class for datamodels for capturing operations that are independent of the UI (like list or galery).
    /// </summary>
    public abstract class CommonAudioVideoDataModel : ManagedInterfaces.BindableObject
    {
        #region Public methods

        /// <summary>
        /// The captureDataModel argument is stored as given and is not checked for null.
        /// </summary>
        public CommonAudioVideoDataModel(ICaptureDataModel captureDataModel)
        {
            this.captureDataModel = captureDataModel;

            // The selection starts empty: blank keys, method None and LastSelected.None. Until
            // something is chosen, setLastSelectedSession() therefore resolves to a null session.
            this.LastSelectedSiteHintSourceKey = string.Empty;
            this.LastSelectedSessionId = string.Empty;
            this.LastSelectedSessionType = CaptureSessionMethod.None;
            this.WhatWasSelectedLast = LastSelected.None;

            // Read once at construction; nothing in this class sets it again.
            this.IsRunningInParallels = BelsaTra.Utils.MachineConfiguration.isRunningInParallels();
            // StatusDataModel exposes the same status instance that ApplyCurrentFilters refreshes,
            // so bindings to it see each update.
            this.StatusDataModel = this.status;
        }

        /// <summary>
        /// Starts the capture session.
        /// </summary>
        /// <param name="sessionInfo">the session to start</param>
        /// <param name="runConfigurationWizard">indicates whether ConfigurationWizard should start during this capture session</param>
        public bool StartCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            // Returns true when an equal session is already active or the new session reports a
            // successful start. Returns false for null input, for a method with no session, or for
            // a failed start.
            var started = false;

            if (sessionInfo != null)
            {
                //if we have an active session that is not the same, stop capture

                if (ActiveSession != null)
                {
                    // The comparison uses CaptureSessionInfo.Equals on the active session's info.
                    // When they are equal, the call succeeds without stopping or restarting
                    // anything.
                    if (ActiveSession.CurrentSessionInfo.Equals(sessionInfo))
                    {
                        // nothing to do we have an active session which is the same
                        started = true;
                    }
                    else
                    {
                        // A different session is active, so StopAll runs before the new session is
                        // looked up and started.
                        this.StopAll();
                    }
                }

                // we should have no active captures

                if (started == false)
                {
                    // The subclass picks the session object by method; a null result leaves
                    // started false.
                    var captureSession = GetCaptureSession(sessionInfo.Method);

                    if (captureSession != null)
                    {
                        // The configuration wizard flag is passed through unchanged.
                        started = captureSession.startCaptureSession(sessionInfo, runConfigurationWizard);
                    }
                }
            }

            return started;
        }

        /// <summary>
        /// Does nothing when ActiveSession is null. It does not clear ActiveSession afterwards.
        /// </summary>
        public void StopCaptureSession()
        {
            if (ActiveSession != null)
            {
                ActiveSession.stopCaptureSession();
            }
        }

        #endregion

        #region Items

        /// <summary>
        /// Returns every item, whether filtered or not; FilteredItems holds only the visible ones.
        /// </summary>
        public List<CapturedItem> AllItems
        {
            get { return this.items.All; }
        }

        /// <summary>
        /// Called by the capture manager for each item a session of this model records.
        /// </summary>
        public virtual void AddItem(CapturedItem item)
        {
            // Each change to the list is followed by ApplyCurrentFilters, so FilteredItems,
            // HasVisibleItems and the status follow the list.
            this.items.Add(item);
            ApplyCurrentFilters();
        }

        public void RemoveItem(CapturedItem item)
        {
            this.items.Remove(item);
            ApplyCurrentFilters();
        }

        /// <summary>
        /// Differs from RemoveItem only in calling the list's FilterAway; the refresh afterwards
        /// rebuilds the visible collection in the same way.
        /// </summary>
        public void FilterItem(CapturedItem item)
        {
            this.items.FilterAway(item);
            ApplyCurrentFilters();
        }

        public void ApplyCurrentFilters()
        {
            // The rebuild is queued to the UI dispatcher because FilteredItems is an observable
            // collection for binding. Visible is read inside the callback, so when several changes
            // come in quickly, each queued rebuild sees the latest list.
            UIDispatcher.BeginInvoke(() =>
            {
                var visible = this.items.Visible;
                // Clearing and refilling keeps the same collection instance, so bindings stay
                // attached. The collection raises one reset and then one add per item.
                FilteredItems.Clear();
                foreach (var item in visible)
                {
                    FilteredItems.Add(item);
                }

                // Follows the rebuilt collection: a filter text that matches nothing gives Count 0
                // and HasVisibleItems false.
                HasVisibleItems = FilteredItems.Count > 0;
                // The status is computed from all items, not only the visible ones.
                this.status.Update(this.items.All);
            });
        }

        public void SetFilterText(string filterText)
        {
            // Only stores the text; its effect appears once ApplyCurrentFilters rebuilds the view.
            this.items.FilterText = filterText;
            ApplyCurrentFilters();
        }

        #endregion

        /// <summary>
        /// Set from outside this class. StartCaptureSession reads it but does not assign it.
        /// </summary>
        public CaptureSession ActiveSession
        {
            get { return this.activeSession; }
            set { this.SetAndNotify(ref this.activeSession, value, "ActiveSession"); }
        }

        public ICaptureStatusDataModel StatusDataModel { get; protected set; }

        // Filtered items list
        public ObservableCollection<CapturedItem> FilteredItems
        {
            get { return this.filteredItems; }
            protected set { this.SetAndNotify(ref this.filteredItems, value, "FilteredItems"); }
        }

        public bool IsNormalView
        {
            get { return this.isNormalView; }
            set { this.SetAndNotify(ref this.isNormalView, value, "IsNormalView"); }
        }

        public bool IsRunningInParallels { get; protected set; }

        /// <summary>
        /// Returns the live list itself. setSessionInformations clears and refills that same
        /// instance, so a caller holding it sees later reloads.
        /// </summary>
        public List<SiteSessionInfo> getAllSites()
        {
            return this.allSites;
        }

        /// <summary>
        /// Linear search by ordinal string equality; returns the first matching site, or null when
        /// none matches.
        /// </summary>
        public SiteSessionInfo FindSite(string sourceKey)
        {
            foreach (var site in this.allSites)
            {
                if (site.SiteSourceKey.Equals(sourceKey))
                {
                    return site;
                }
            }

            return null;
        }

        public SiteHintsDisclaimer SiteDisclaimer
        {
            get { return this.siteDisclaimer; }
            set { this.SetAndNotify(ref this.siteDisclaimer, value, "SiteDisclaimer"); }
        }

        /// <summary>
        /// Opens the address from getReportProblemUrl with Process.Start. Any exception is logged
        /// at Error level and swallowed, so the caller gets no failure signal.
        /// </summary>
        public void giveFeedback()
        {
            try
            {
                System.Diagnostics.Process.Start(getReportProblemUrl());
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.Error, "Error in CommonAudioVideoDataModel.giveFeedback()" + e.Message);
            }
        }

        #region CbUpdate

        public ICbUpdate CbUpdate
        {
            get { return this.cbUpdate; }
            set { this.SetAndNotify(ref this.cbUpdate, value, "CbUpdate"); }
        }

        #endregion

        public bool IsFeatureEnabled
        {
            get { return this.isFeatureEnabled; }
            protected set { this.SetAndNotify(ref this.isFeatureEnabled, value, "IsFeatureEnabled"); }
        }

        public virtual bool IsFeatureStarted
        {
            get { return this.isFeatureStarted; }
            set { this.SetAndNotify(ref this.isFeatureStarted, value, "IsFeatureStarted"); }
        }

        public FeatureState FeatureState
        {
            get { return this.featureState; }
            set { this.SetAndNotify(ref this.featureState, value, "FeatureState"); }
        }

        public bool HasVisibleItems
        {
            get { return this.hasVisibleItems; }
            set { this.SetAndNotify(ref this.hasVisibleItems, value, "HasVisibleItems"); }
        }

        /// <summary>
        /// Unlike HasVisibleItems, this is not computed here; whoever tracks the selection must set
        /// it.
        /// </summary>
        public bool HasSelectedVisibleItems
        {
            get { return this.hasSelectedVisibleItems; }
            set { this.SetAndNotify(ref this.hasSelectedVisibleItems, value, "HasSelectedVisibleItems"); }
        }

        public string LastCapturedSiteName
        {
            get { return this.lastCapturedSiteName; }
            set { this.SetAndNotify(ref this.lastCapturedSiteName, value, "LastCapturedSiteName"); }
        }

        /// <summary>
        /// These keys are what setLastSelectedSession() uses to rebuild LastCaptureSession.
        /// LastSelectedSessionId is publicly settable, and neither selection method touches it.
        /// </summary>
        public string LastSelectedSiteHintSourceKey {get; protected set;}
        public string LastSelectedSessionId { get; set;}

        public CaptureSessionMethod LastSelectedSessionType { get; protected set; }
        public LastSelected WhatWasSelectedLast { get; protected set; }

        /// <summary>
        /// The private setter means only setLastSelectedSession changes this value, and it raises
        /// change notification.
        /// </summary>
        public CaptureSessionInfo LastCaptureSession 
        {
            get { return this.lastCaptureSession; }
            private set { this.SetAndNotify(ref this.lastCaptureSession, value, "LastCaptureSession"); }
        }

        /// <summary>
        /// Null clears the site name, source key, method and kind. Otherwise the method copies them
        /// from sessionInfo, and IsMethod decides whether a method or a site counts as the last
        /// selection.
        /// </summary>
        public virtual void setLastSelectedSession(CaptureSessionInfo sessionInfo)
        {
            if (sessionInfo == null)
            {
                this.LastCapturedSiteName = string.Empty;
                this.LastSelectedSiteHintSourceKey = string.Empty;
                this.LastSelectedSessionType = CaptureSessionMethod.None;
                this.WhatWasSelectedLast = LastSelected.None;
            }
            else
            {
                this.LastCapturedSiteName = sessionInfo.SiteName;
                this.LastSelectedSiteHintSourceKey = sessionInfo.SiteSourceKey;
                this.LastSelectedSessionType = sessionInfo.Method;
                this.WhatWasSelectedLast = sessionInfo.IsMethod ? LastSelected.Method : LastSelected.Site;
            }

            this.LastCaptureSession = sessionInfo;
        }

        /// <summary>
        /// Rebuilds the selection from the stored keys. A method is looked up again through
        /// getMethodSessionInfo and a site through FindSite, so the result depends on the site list
        /// from the last setSessionInformations. A site key that is no longer listed gives null,
        /// which clears the selection.
        /// </summary>
        protected void setLastSelectedSession()
        {
            CaptureSessionInfo lastSelectedSession = null;

            if (this.WhatWasSelectedLast == LastSelected.Method)
            {
                lastSelectedSession = CaptureSessionInfo.getMethodSessionInfo(this.LastSelectedSessionType, false, false);
            }
            else if (this.WhatWasSelectedLast == LastSelected.Site)
            {
                lastSelectedSession = this.FindSite(this.LastSelectedSiteHintSourceKey);
            }

            setLastSelectedSession(lastSelectedSession);
        }

        /// <summary>
        /// Overlays server text on an existing info. A null or empty server field keeps the current
        /// value, so earlier defaults remain. Text1 maps to Instructions, and HelpSection1 to 3 map
        /// to tips, not-detected and failed help.
        /// </summary>
        private void fillUpMethodInfos_FromServer(CaptureSessionInfo info, Server_CaptureMethodData serverData)
        {
            // Only overwrite info that we got from server before if filled in (do not overwrite it with empty string).
            if (!string.IsNullOrEmpty(serverData.Text1))
            {
                info.Instructions = serverData.Text1;
            }

            if (!string.IsNullOrEmpty(serverData.HelpSection1))
            {
                info.HelpSection_TipsAndTricks = serverData.HelpSection1;
            }

            if (!string.IsNullOrEmpty(serverData.HelpSection2))
            {
                info.HelpSection_NotDetected = serverData.HelpSection2;
            }

            if (!string.IsNullOrEmpty(serverData.HelpSection3))
            {
                info.HelpSection_Failed = serverData.HelpSection3;
            }
        }

        /// <summary>
        /// Walks every CaptureSessionMethod value. Each info that getMethodSessionInfo returns gets
        /// empty Instructions and the three shared default help resources; values without an info
        /// (null) are skipped.
        /// </summary>
        private void fillUpDefaultDataForAllMethods()
        {
            foreach (CaptureSessionMethod method in System.Enum.GetValues(typeof(CaptureSessionMethod)))
            {
                CaptureSessionInfo session_info = CaptureSessionInfo.getMethodSessionInfo(method, false, false);
                if (session_info != null)
                {
                    session_info.Instructions = string.Empty;
                    session_info.HelpSection_TipsAndTricks = GUIUtils.GetStringResource("SaveVideoDefaultSourceData_HelpSection_TipsAndTricks");
                    session_info.HelpSection_NotDetected = GUIUtils.GetStringResource("SaveVideoDefaultSourceData_HelpSection_NotDetected");
                    session_info.HelpSection_Failed = GUIUtils.GetStringResource("SaveVideoDefaultSourceData_HelpSection_Failed");
                }
            }
        }

        /// <summary>
        /// Defaults are written before the server values are overlaid, so non-empty server text
        /// takes precedence. This method does not re-resolve the stored selection;
        /// setLastSelectedSession() has to be called for that.
        /// </summary>
        protected void setSessionInformations(Server_CaptureSessionsData serverData)
        {
            this.SiteDisclaimer = serverData.Server_Disclaimer;

            this.fillUpDefaultDataForAllMethods();

            foreach (var serverMethod in serverData.Server_Methods)
            {
                CaptureSessionInfo session_info = CaptureSessionInfo.getMethodSessionInfo(serverMethod.Method, false, false);
                if (session_info != null)
                {
                    this.fillUpMethodInfos_FromServer(session_info, serverMethod);
                }
            }

            // The site list is rebuilt from scratch. Each new SiteSessionInfo receives its
            // method's info, which the two steps above have already updated, through
            // setDefaultMethodDataIfNeeded.
            this.allSites.Clear();
            foreach (var site in serverData.Server_Sites)
            {
                SiteSessionInfo session_info = new SiteSessionInfo(site);
                session_info.setDefaultMethodDataIfNeeded(CaptureSessionInfo.getMethodSessionInfo(site.Method, false, false));
                this.allSites.Add(session_info);
            }
        }

        #region Abstract methods

        /// <summary>
        /// Subclass hooks: StartCaptureSession calls StopAll before switching sessions,
        /// GetCaptureSession supplies the session to start, and getReportProblemUrl feeds
        /// giveFeedback.
        /// </summary>
        public abstract void StartOperations();
        public abstract void StopOperations();
        public abstract void Cleanup();
        public abstract void StopAll();
        public abstract CaptureSession GetCaptureSession(CaptureSessionMethod method);

        public abstract string getReportProblemUrl();

        #endregion

        #region Privates

        protected ICaptureDataModel captureDataModel;
        /// <summary>
        /// Backing store for all items and the visible items. In this class it changes only through
        /// the item methods above, each of which then calls ApplyCurrentFilters.
        /// </summary>
        protected readonly CapturedItemsList items = new CapturedItemsList();
        /// <summary>
        /// Exposed as StatusDataModel and refreshed inside the dispatched filter rebuild.
        /// </summary>
        private readonly CaptureStatusDataModel status = new CaptureStatusDataModel();
        private CaptureSession activeSession;
        /// <summary>
        /// Filled in place by ApplyCurrentFilters; the protected setter is the only way to replace
        /// it.
        /// </summary>
        private ObservableCollection<CapturedItem> filteredItems = new ObservableCollection<CapturedItem>();
        private bool isNormalView;
        private List<SiteSessionInfo> allSites = new List<SiteSessionInfo>();
        private string lastCapturedSiteName = string.Empty;
        private SiteHintsDisclaimer siteDisclaimer;
        private ICbUpdate cbUpdate;
        private bool isFeatureEnabled;
        private bool isFeatureStarted;
        private FeatureState featureState;
        private bool hasVisibleItems;
        private bool hasSelectedVisibleItems;
        private CaptureSessionInfo lastCaptureSession;

        #endregion
    }
}
