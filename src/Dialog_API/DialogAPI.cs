/*
 * Keeps one shared DialogAPI that sends client information to a server through the "clientinfo",
 * "restrictedfeature" and "getaction" calls. It turns the UpdateBlock the server returns into
 * buy-now, update and additional dialogs, button data and four web-control data models.
 * InitializeDialogAPI must run first to fill the shared DialogAPIData; before that most public
 * methods log the call and return. Reporting either runs all at once (ReportToServer runs
 * StartReporting, then FinishReporting) or in two steps: BeginReportingToServerAsync runs
 * StartReporting on a background thread, and HandleAfterAsyncReporting later calls
 * FinishReporting, which waits for that thread to end. While isInReporting is set the update block
 * counts as being rewritten, and readers refuse to use it. Start and end flags limit how many
 * windows appear during startup and at exit, and dialog display, button reads and server actions
 * are run through UIDispatcher.Invoke.
 */
using IxroVex;
using fastJSON;
using ManagedConfig;
using ManagedInterfaces;
using BelsaTra;
using BelsaTra.ArtistBrowser;
using BelsaTra.BaseServices.DebugUtils;
using jData;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace Dialog_API
{
    // We keep it that way, for legacy ... but it would've been better to use a "Component" hosted in ClientContext:
    // now that services hosted inside ClientContext exist (example: IDialogLauncher):
    [System.Reflection.Obfuscation(Exclude = true)]
    public class DialogAPI
    {
        /// <summary>
        /// Web-control data models, registered with InternetStatus in InitializeDialogAPI and
        /// filled from the update block by updateWebDataModels after each successful report.
        /// </summary>
        public MainWndFooterWebCtrlDataModel mainWndFooterWebCtrlDataModel = new MainWndFooterWebCtrlDataModel();
        public DashboardProposalsWebCtrlDataModel dashboardProposalsWebCtrlDataModel = new DashboardProposalsWebCtrlDataModel();
        public TormeraAppsTabWebCtrlDataModel tormeraAppsTabWebCtrlDataModel = new TormeraAppsTabWebCtrlDataModel();
        public MusicZoomWebCtrlDataModel musicZoomWebCtrlDataModel = new MusicZoomWebCtrlDataModel();

        // singleton
        public static DialogAPI Instance { private set; get; }

        /// <summary>
        /// Runs the first time the type is used, so Instance exists before any caller can reach it.
        /// </summary>
        static DialogAPI()
        {
            Instance = new DialogAPI();
            Instance.CanShowBuyNowContext = true; // will stay true, unless a restricted feature deactivates it;
        }

        /// <summary>
        /// Stays null until InitializeDialogAPI runs; every public entry point that needs it checks
        /// for null first. It holds the configuration, the license manager and the last UpdateBlock
        /// from the server.
        /// </summary>
        private DialogAPIData data = null;
        /// <summary>
        /// Non-null only while the background report started by BeginReportingToServerAsync is
        /// running. ThreadRun clears it when done, FinishReporting polls it, and AbortAllRequests
        /// uses it to decide whether a call is in flight.
        /// </summary>
        private System.Threading.Thread reportingThread = null;
        /// <summary>
        /// Set while the update block is being replaced. StartReporting clears it on failure and
        /// FinishReporting clears it after success. Dialog and button readers return empty results
        /// while it is set.
        /// </summary>
        private bool isInReporting = false;

        /// <summary>
        /// Startup and exit bookkeeping. The *AtStart flags count only until isStartupTrioOver is
        /// set. ShowAdditionalDialog reads them so that at most one of update, buy-now or
        /// additional appears at start, and at most one of buy-now or additional at exit.
        /// </summary>
        private bool hadEmergencyUpdateAtStart = false;
        private bool hadBuyNowAtStart = false;
        private bool isStartupTrioOver = false;
        private bool hasUpdateBlockForEnd = false;
        private bool hadBuyNowAtEnd = false;

        private DialogManager dlgManager = null;

        /// <summary>
        /// True only when the last clientinfo response parsed into an UpdateBlock.
        /// PickAndShowDialog uses false to choose the fixed offline buy-now dialog.
        /// </summary>
        private bool isUpdateBlockDownloaded = false;

        public System.Action actionRefreshButtons;

        /// <summary>
        /// Must be assigned by the hosting code before any navigation action arrives, because
        /// navigateToItem invokes it without a null check.
        /// </summary>
        public static System.Action<ETabButtonsSelection, object, string> NavigateToItemFromOtherTab = null;

        /// <summary>
        /// hadNormalStartup is set by SetStartupOver or onInternetIsBack. The two phase flags are
        /// set only when the matching startup call found the internet up; SetStartupOver needs
        /// both.
        /// </summary>
        private bool hadNormalStartup = false;
        private bool hadNetInStartupPhase1 = false;
        private bool hadNetInStartupPhase2 = false;

        /// <summary>
        /// Serialises ShowPreBuyDialog callers, which may come from several threads.
        /// </summary>
        private static object lockerPRE = new object();

        /// <summary>
        /// Set once by WindowsShuttingDown and never cleared. Afterwards PickAndShowDialog refuses
        /// to show anything, and TormeraIsClosing tags the report as an OS shutdown.
        /// </summary>
        private bool isWindowsShuttingDown;

        /// <summary>
        /// parseActionUrl matches this prefix against a lower-cased URL, so the prefix itself must
        /// stay lower-case.
        /// </summary>
        public static readonly string actionUrlPrefix = "action:";

        /// <summary>
        /// Builds a fresh DialogAPIData from the arguments and hands the same object to a new
        /// DialogManager. ActiveTormeraView is set only while it is still Undefined, so a view
        /// chosen earlier wins over tormeraView. The data models are registered with InternetStatus
        /// here, and registering them again would make later calls add them a second time.
        /// </summary>
        public void InitializeDialogAPI(int tormeraView, ITormeraConfig rsConfig, ILicenseManager license, bool is64BitOS, string screenResolution, string tormeraHash, IDialogLauncher dialogLauncher)
        {
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "InitializeDialogAPI");
            this.data = new DialogAPIData();
            this.data.rsConfig = rsConfig;
            this.data.licenseManager = license;
            this.data.is64BitOS = is64BitOS;
            this.data.screenResolution = screenResolution;
            this.data.tormeraHash = tormeraHash;
            this.data.dialogLauncher = dialogLauncher;

            // Checked so that a repeat call does not overwrite a view that is already set.
            if( DialogAPIStatics.ActiveTormeraView == TormeraViewType.Undefined )
            {
                DialogAPIStatics.ActiveTormeraView = (TormeraViewType)tormeraView;
            }

            this.dlgManager = new DialogManager(this.data);

            mainWndFooterWebCtrlDataModel.setConfig(rsConfig);

            // Well the start has begun, but these contexts are not yet ready to receive our internet-status-notification
            // and we can't initiate the navigation flow .. 
            InternetStatus.Instance.addInternetDependingTab(mainWndFooterWebCtrlDataModel);
            InternetStatus.Instance.addInternetDependingTab(dashboardProposalsWebCtrlDataModel);
            InternetStatus.Instance.addInternetDependingTab(tormeraAppsTabWebCtrlDataModel);
            InternetStatus.Instance.addInternetDependingTab(musicZoomWebCtrlDataModel);
        }

        /// <summary>
        /// Requires that InitializeDialogAPI has already run, since it copies the configuration,
        /// resolution, hash and launcher from the current data. It swaps in a new license manager
        /// and view and creates a new DialogManager. It clears the per-session dialog flags and the
        /// downloaded marker, so the previous update block is discarded. hadNormalStartup, the
        /// startup phase flags and isInReporting are left as they were.
        /// </summary>
        public void initializeTestingToolSession(TormeraViewType viewType, ILicenseManager licenseManager)
        {
            DialogAPIData newData = new DialogAPIData();
            newData.rsConfig = this.data.rsConfig;
            newData.licenseManager = licenseManager;
            newData.screenResolution = this.data.screenResolution;
            newData.is64BitOS = this.data.is64BitOS;
            newData.tormeraHash = this.data.tormeraHash;
            newData.dialogLauncher = this.data.dialogLauncher;

            DialogAPIStatics.ActiveTormeraView = viewType;
            DialogAPIStatics.PreferredTormeraView = viewType;

            this.data = newData;
            this.dlgManager = new DialogManager(newData);

            this.hadEmergencyUpdateAtStart = false;
            this.hadBuyNowAtStart = false;
            this.isStartupTrioOver = false;
            this.hasUpdateBlockForEnd = false;
            this.hadBuyNowAtEnd = false;
            this.isUpdateBlockDownloaded = false;
        }

        /// <summary>
        /// Only stores the flag in the shared data; nothing here acts on it.
        /// </summary>
        public void TraySeesClient(bool traySeesClient)
        {
            this.data.traySeesClient = traySeesClient;
        }

        /// <summary>
        /// Synchronous report, used for startup after the internet returns and for closing.
        /// FinishReporting runs only when StartReporting succeeded, because a failed StartReporting
        /// has already cleared isInReporting. It also returns false without a server call when
        /// another report is still running.
        /// </summary>
        public void ReportToServer(ciReason mainReason)
        {
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "ReportToServer. Reason: " + mainReason.ToString());

            if (InternetStatus.Instance.NoInternetAvailable)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "AFAIK internet connection is down.");
                return;
            }

            if (this.data == null)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "Reporting before init. Ignored.");
                return;
            }

            if (StartReporting(mainReason))
            {
                FinishReporting();
            }
        }

        /// <summary>
        /// First half of the asynchronous report; HandleAfterAsyncReporting must be called later to
        /// process the result. Returns at once while the server call runs on a background thread.
        /// </summary>
        public void BeginReportingToServerAsync(ciReason mainReason)
        {
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "BeginReportingToServerAsync. Reason: " + mainReason.ToString());

            if (InternetStatus.Instance.NoInternetAvailable)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "AFAIK internet connection is down.");
                return;
            }

            // Set before the null-data check, so any call made with the internet up counts as
            // phase 1 for SetStartupOver.
            this.hadNetInStartupPhase1 = true;

            // ContextManager.InitAfterMainWindowClientAreaStarted() will call this. Internet at start?
            // Depending on the type of reporting we might start only an internet context if internets are available.

            if (this.data == null)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "Reporting before init. Ignored.");
                return;
            }

            if (this.isInReporting)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "Already in Reporting, ignoring this call.");
                return;
            }
            // Set here, before the thread exists, so that StartReporting on the thread is told not
            // to test the flag again. Otherwise it would see its own flag and give up.
            this.isInReporting = true;

            try
            {
                reportingThread = new System.Threading.Thread(this.ThreadRun);
                // A background thread does not keep the process alive if the application exits
                // while the server call is still pending.
                reportingThread.IsBackground = true;
                this.reportingThread.Start(mainReason);
            }
            catch (Exception ex)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "Failed creating the thread: " + ex.Message);
                this.reportingThread = null;
                // Undoes the in-reporting flag so that later reports and readers are not blocked
                // by a thread that never started.
                this.isInReporting = false;
            }
        }

        /// <summary>
        /// Second half of the asynchronous report. FinishReporting blocks until the background
        /// thread has cleared reportingThread, then may show an emergency update. If the background
        /// StartReporting failed, isInReporting is already false and FinishReporting just logs and
        /// returns.
        /// </summary>
        public void HandleAfterAsyncReporting()
        {
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "HandleAfterAsyncReporting");

            if (InternetStatus.Instance.NoInternetAvailable)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "AFAIK internet connection is down.");
                return;
            }

            this.hadNetInStartupPhase2 = true;

            if (this.data == null)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "Reporting before init. Ignored.");
                return;
            }

            FinishReporting();
        }

        /// <summary>
        /// Asks the server how to react to a feature the license does not allow. The response is
        /// parsed as an UpdateBlock but only used locally and never stored in data. The first
        /// available description is shown, in the order Buynow, Update, AdditionalDlg. This path
        /// calls dlgManager.ShowDialog directly, so the startup limits, shutdown checks and
        /// isInReporting check of PickAndShowDialog do not apply.
        /// </summary>
        public void featureUnavailable(EnumTormeraFeatures feature)
        {
            string featureName = feature.ToString();
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "FeatureUnavailable: " + featureName);

            if (InternetStatus.Instance.NoInternetAvailable)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "AFAIK internet connection is down.");
                return;
            }

            if (this.data == null)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "FeatureUnavailable before init. Ignored.");
                return;
            }

            // The blocking server call runs inside the dispatcher invoke, so the calling thread
            // waits for both the request and any dialog.
            UIDispatcher.Invoke(() =>
            {
                try
                {
                    RestrictedFeatureData restrictedFeature = new RestrictedFeatureData();
                    restrictedFeature.feature = (int)feature;
                    restrictedFeature.featurename = featureName;
                    // The client info always carries normalStartup as its reason here, whatever
                    // the real state is.
                    restrictedFeature.ClientInfo = new CClientInfo(ciReason.normalStartup, data);

                    string json = JSON.Instance.ToJSON(restrictedFeature, false);
                    string jsonResult = ServerCommunicationHelper.doAPICall("restrictedfeature", json);

                    UpdateBlock updateData = JSON.Instance.ToObject<UpdateBlock>(jsonResult);
                    if (updateData == null)
                    {
                        throw new Exception("JSON failed to unpack data (FeatureUnavailable)!");
                    }
                    {
                        if (updateData.Buynow != null && updateData.Buynow.DialogDescription != null)
                        {
                            Logger.Instance().DialogAPILog(LogLevels.logINFO, "FeatureUnavailable shows a BuyNow.");

                            this.dlgManager.ShowDialog(updateData.Buynow.DialogDescription, feature);
                        }
                        else if (updateData.Update != null && updateData.Update.DialogDescription != null)
                        {
                            Logger.Instance().DialogAPILog(LogLevels.logINFO, "FeatureUnavailable shows an Update.");
                            this.dlgManager.ShowDialog(updateData.Update.DialogDescription, feature);
                        }
                        else if (updateData.AdditionalDlg != null && updateData.AdditionalDlg.DialogDescription != null)
                        {
                            Logger.Instance().DialogAPILog(LogLevels.logINFO, "FeatureUnavailable shows an Additional.");
                            this.dlgManager.ShowDialog(updateData.AdditionalDlg.DialogDescription, feature);
                        }
                        else
                        {
                            Logger.Instance().DialogAPILog(LogLevels.logERROR, "FeatureUnavailable shows NOTHING?!");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance().DialogAPILog(LogLevels.logERROR, "Error reporting (Feature Unavailable) to server: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Reads the cached buy-now section on the UI thread. It returns a default BuyNowButtonData
        /// when data is missing or a report is in progress, and also when the section is missing
        /// after a normal startup. With no section before a normal startup, it returns a disabled
        /// button whose state is the license manager's adjustment of "empty".
        /// </summary>
        public BuyNowButtonData GetBuyNowButtonData()
        {
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "GetBuyNowButtonData");
            BuyNowButtonData retValue = new BuyNowButtonData();

            if (this.data == null)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "GetBuyNowButtonData before init. Returns empty.");
                return retValue;
            }

            UIDispatcher.Invoke(() =>
            {
                // A report may be replacing the update block at this moment, so the empty default
                // is returned instead of half-written data.
                if (this.isInReporting)
                {
                    Logger.Instance().DialogAPILog(LogLevels.logERROR, "Data is dirty. Returns empty.");
                    return;
                }

                if (this.data.updateBlock == null || this.data.updateBlock.Buynow == null)
                {
                    // probably too early, or Tormera version breaks the protocol
                    if (this.hadNormalStartup)
                    {
                        Logger.Instance().DialogAPILog(LogLevels.logERROR, "Logic error, this should not happen.");
                        return;
                    }

                    // Some S or SX version don't support it at all?
                    retValue = new BuyNowButtonData
                    {
                        caption = null,
                        tooltip = null,
                        state = this.data.licenseManager.AdjustBuyNowStateByLicense(EnumBuyNowButtonStateType.empty),
                        isEnabled = false // somebody else should click it
                    };
                    return;
                }

                // The state is passed through AdjustBuyNowStateByLicense again on top of the
                // adjustment StartReporting already applied. The button is enabled only while the
                // internet is available.
                retValue = new BuyNowButtonData
                {
                    caption = this.data.updateBlock.Buynow.BuynowButtonText,
                    tooltip = this.data.updateBlock.Buynow.BuynowButtonTooltip,
                    state = this.data.licenseManager.AdjustBuyNowStateByLicense((EnumBuyNowButtonStateType)this.data.updateBlock.Buynow.BuynowButtonState),
                    isEnabled = !InternetStatus.Instance.NoInternetAvailable
                };

                Logger.Instance().DialogAPILog(LogLevels.logINFO, "GetBuyNowButtonData: cap: " + retValue.caption + " / tt: " + retValue.tooltip + " / state:" + retValue.state.ToString());
            });

            return retValue;
        }

        /// <summary>
        /// Returns a default UpdateButtonData when not initialised, while reporting, or when there
        /// is no Update section. Otherwise the button is visible only for EmergencyUpdate or
        /// FreeUpdate, and any other state keeps it hidden but still carries the caption and
        /// tooltip.
        /// </summary>
        public UpdateButtonData GetUpdateButtonData()
        {
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "GetUpdateButtonData");
            UpdateButtonData retValue = new UpdateButtonData();

            if (this.data == null)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "GetUpdateButtonData before init. Returns empty.");
                return retValue;
            }

            UIDispatcher.Invoke(() =>
            {
                if (this.isInReporting)
                {
                    Logger.Instance().DialogAPILog(LogLevels.logERROR, "Data is dirty. Returns empty.");
                    return;
                }

                if (this.data.updateBlock == null || this.data.updateBlock.Update == null)
                {
                    Logger.Instance().DialogAPILog(LogLevels.logERROR, "GetUpdateButtonData called too early or the server response was wrong. Returns empty.");
                    return;
                }

                eUpdateAvailableResults updateAvailableState = (eUpdateAvailableResults)this.data.updateBlock.Update.UpdateButtonState;

                retValue = new UpdateButtonData
                {
                    IsVisible = updateAvailableState == eUpdateAvailableResults.EmergencyUpdate || updateAvailableState == eUpdateAvailableResults.FreeUpdate,
                    Caption = this.data.updateBlock.Update.UpdateButtonText,
                    Tooltip = this.data.updateBlock.Update.UpdateButtonTooltip
                };

                Logger.Instance().DialogAPILog(LogLevels.logINFO, "GetUpdateButtonData: cap: " + retValue.Caption + " / tt: " + retValue.Tooltip + " / vis: " + retValue.IsVisible.ToString());
            });

            return retValue;
        }

        /// <summary>
        /// Rewrites the buy-now page name inside the cached description object, so the change stays
        /// for later buy-now dialogs until the next call or the next report. Example: restricted
        /// turns "buy.htm" into "buy_restricted.htm", and the Contains test stops a second call
        /// from producing "buy_restricted_restricted.htm". Unrestricted turns it back into
        /// "buy.htm". Replace changes every occurrence in the string, not just the file name.
        /// </summary>
        private void applyMusicRecorderHack(bool isEllemexRestrictedFeature)
        {
            DialogDescriptionGeneral descriptionGeneral = this.data.getBuyNowDialogDescription();
            if (descriptionGeneral != null && !string.IsNullOrEmpty(descriptionGeneral.content))
            {
                if (isEllemexRestrictedFeature)
                {
                    if (!descriptionGeneral.content.Contains("_restricted.htm"))
                    {
                        descriptionGeneral.content = descriptionGeneral.content.Replace(".htm", "_restricted.htm");
                    }
                }
                else
                {
                    descriptionGeneral.content = descriptionGeneral.content.Replace("_restricted.htm", ".htm");
                }
            }
        }

        /// <summary>
        /// Only the music-recorder view switches between the restricted and normal page before the
        /// buy-now dialog opens; every other view shows the cached page unchanged.
        /// </summary>
        public void openBuyNowDialog(bool isEllemexRestrictedFeature = false)
        {
            if (TormeraInfo.Instance.IsTormeraMusicRecorderView)
            {
                this.applyMusicRecorderHack(isEllemexRestrictedFeature);
            }
            this.ShowBuyNowDialog(EnumTormeraFeatures.BuyNow);
        }

        /// <summary>
        /// Shows the buy-now dialog unless an emergency update already appeared during this
        /// startup. A shown dialog is recorded as the start window or the exit window, and
        /// ShowAdditionalDialog reads these records to skip its own window.
        /// </summary>
        public void ShowBuyNowDialog(EnumTormeraFeatures feature)
        {
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "ShowBuyNowDialog");

            if (InternetStatus.Instance.NoInternetAvailable)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "AFAIK internet connection is down.");
                return;
            }

            if (this.data == null)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "ShowBuyNowDialog before init. Ignored.");
                return;
            }

            UIDispatcher.Invoke(() =>
            {
                // Once startup is over this check no longer applies, so a later buy-now request is
                // shown even after an emergency update.
                if (!isStartupTrioOver && hadEmergencyUpdateAtStart)
                {
                    Logger.Instance().DialogAPILog(LogLevels.logERROR, "Already had one window at start. Skipping ShowBuyNowDialog.");
                    return;
                }

                if (PickAndShowDialog(ePickDialog.pickBuyNow, feature))
                {
                    if (!isStartupTrioOver)
                    {
                        this.hadBuyNowAtStart = true;
                    }
                    if (hasUpdateBlockForEnd)
                    {
                        this.hadBuyNowAtEnd = true;
                    }
                }
            });
        }

        /// <summary>
        /// Shows the cached update description with no startup or exit bookkeeping; the only limits
        /// are the internet, initialisation and PickAndShowDialog's own guards.
        /// </summary>
        public void ShowUpdateDialog()
        {
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "ShowUpdateDialog");

            if (InternetStatus.Instance.NoInternetAvailable)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "AFAIK internet connection is down.");
                return;
            }

            if (this.data == null)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "ShowUpdateDialog before init. Ignored.");
                return;
            }

            UIDispatcher.Invoke(() =>
            {
                PickAndShowDialog(ePickDialog.pickUpdate);
            });
        }

        /// <summary>
        /// Both phases must have seen the internet. Otherwise the flags stay false and
        /// onInternetIsBack later runs the full startup report, the start dialog and the additional
        /// dialog.
        /// </summary>
        public void SetStartupOver()
        {
            // final startup code calls this; once we have done both contacts to api/clientinfo, we are OK
            // from now on ShowXXXX will allow showing ads / buy now windows

            if (hadNetInStartupPhase1 && hadNetInStartupPhase2)
            {
                hadNormalStartup = true;
                this.isStartupTrioOver = true;
            }
        }

        /// <summary>
        /// The additional dialog has the lowest priority. It is skipped on a StashPC, during
        /// startup after an emergency update or buy-now window, and at exit after a buy-now window.
        /// </summary>
        public void ShowAdditionalDialog()
        {
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "ShowAdditionalDialog");

            if (InternetStatus.Instance.NoInternetAvailable)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "AFAIK internet connection is down.");
                return;
            }

            if (this.data == null)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "ShowAdditionalDialog before init. Ignored.");
                return;
            }

            if (TormeraInfo.Instance.IsStashPC)
            {
                return;
            }

            UIDispatcher.Invoke(() =>
            {
                if (!this.isStartupTrioOver)
                {
                    if (this.hadEmergencyUpdateAtStart || this.hadBuyNowAtStart)
                    {
                        Logger.Instance().DialogAPILog(LogLevels.logERROR, "Already had one window at start. Skipping AdditionalDlg.");
                        return;
                    }
                }

                // hasUpdateBlockForEnd is set only by a shutdown report, so this check applies
                // only to the exit sequence.
                if (this.hasUpdateBlockForEnd && this.hadBuyNowAtEnd)
                {
                    Logger.Instance().DialogAPILog(LogLevels.logERROR, "Already had one window at end. Skipping AdditionalDlg.");
                    return;
                }

                PickAndShowDialog(ePickDialog.pickAdditional);
            });
        }

        // ONLY cancels, THE DIALOG MUST TAKE CARE TO CLOSE
        public void AbortAllRequests()
        {
            // reportingThread is set only during an asynchronous report, so a synchronous
            // ReportToServer in progress is not aborted from here.
            if (this.reportingThread != null)
            {
                Logger.Instance().TormeraNotifierLog(LogLevels.logINFO, "Aborting all requests...");
                ServerCommunicationHelper.abortAPICall();
            }
        }

        // used by upper layer _after_ UIContext is up
        public void onInternetIsBack(System.Action actionShowAppStartDialog)
        {
            if (hadNormalStartup == false)
            {
                // start reporting after we found out that the internet is on
                this.ReportToServer(ciReason.normalStartup);

                actionShowAppStartDialog.Invoke();

                this.ShowAdditionalDialog();

                // The report above was this start's contact with the server in both phases.
                this.hadNetInStartupPhase1 = this.hadNetInStartupPhase2 = true;
                SetStartupOver();

                hadNormalStartup = true;
            }
            else
            {
                actionRefreshButtons?.Invoke();
            }
        }

        /// <summary>
        /// Shows the pre-buy dialog on the UI thread and hands back whether the user chose to buy.
        /// An out parameter cannot be used inside a lambda, so the answer goes through the local
        /// userWantsBuyNow and is copied after Invoke returns.
        /// </summary>
        public void ShowPreBuyDialog(preBuyNowFeatures preFeature, out bool shouldCallBuyNow)
        {
            //[MTA]
            lock (lockerPRE)
            {
                bool userWantsBuyNow = false;
                BelsaTra.Utils.UIDispatcher.Invoke(() =>
                {
                    this.dlgManager.ShowPreBuyDialog(preFeature, out userWantsBuyNow);
                });
                shouldCallBuyNow = userWantsBuyNow;
            }
        }

        /// <summary>
        /// Common gate for dialogs taken from the cached update block. It refuses while Windows or
        /// Tormera is shutting down, before init, and while reporting. It then takes the
        /// description for the requested kind, leaving null when the block or section is missing,
        /// and returns whatever the DialogManager reports as shown.
        /// </summary>
        private bool PickAndShowDialog(ePickDialog pickDlgType, EnumTormeraFeatures feature = EnumTormeraFeatures.None)
        {
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "PickAndShowDialog: " + pickDlgType.ToString());

            if (this.isWindowsShuttingDown)
            {
                Logger.Instance().DialogAPILog(LogLevels.logFATAL, "Windows is shutting down. Call of PickAndShowDialog ignored.");
                return false;
            }

            //[singular: bug#138403]: no more dialogues if Tormera told us to shut down
            if (TormeraStatus.Instance.IsShutDownByICE)
            {
                Logger.Instance().DialogAPILog(LogLevels.logFATAL, "Tormera is shutdown by ICE. Call of PickAndShowDialog ignored.");
                return false;
            }

            if (this.data == null)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "PickAndShowDialog before init. Ignored.");
                return false;
            }

            // Refusing here stops a dialog from being built out of an update block that
            // StartReporting is replacing.
            if (this.isInReporting)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "Data is dirty. Call of PickAndShowDialog ignored.");
                return false;
            }

            CDialogDescription pickedDescription = null;
            if( this.data.updateBlock != null )
            {
                switch( pickDlgType )
                {
                    case ePickDialog.pickUpdate:
                        if( this.data.updateBlock.Update != null )
                        {
                            pickedDescription = this.data.updateBlock.Update.DialogDescription;
                        }
                        break;
                    case ePickDialog.pickBuyNow:
                        if( this.data.updateBlock.Buynow != null )
                        {
                            pickedDescription = this.data.updateBlock.Buynow.DialogDescription;
                        }
                        break;
                    case ePickDialog.pickAdditional:
                        if( this.data.updateBlock.AdditionalDlg != null )
                        {
                            pickedDescription = this.data.updateBlock.AdditionalDlg.DialogDescription;
                        }
                        break;
                }
            }

            // hack for offline BuyNow scenario
            if (pickedDescription == null && pickDlgType == ePickDialog.pickBuyNow && this.isUpdateBlockDownloaded == false)
            {
                return this.dlgManager.ShowFixedDialog(pickedDescription, feature);
            }
            else
            {
                return this.dlgManager.ShowDialog(pickedDescription, feature);
            }
        }

        /// <summary>
        /// Calls "clientinfo" and stores the parsed UpdateBlock in data. On success it leaves
        /// isInReporting set for FinishReporting to clear and returns true; on any exception it
        /// clears the flag and returns false. handleInReportingFlag is false only from ThreadRun,
        /// because BeginReportingToServerAsync has already set the flag.
        /// </summary>
        private bool StartReporting(ciReason mainReason, bool handleInReportingFlag = true)
        {
            //[ellemex9357]
            if (handleInReportingFlag)
            {
                if (this.isInReporting)
                {
                    Logger.Instance().DialogAPILog(LogLevels.logERROR, "Already in Reporting, ignoring this call.");
                    return false; // > skips FinishReporting
                }
                this.isInReporting = true;
            }

            try
            {
                // input
                CClientInfo info = new CClientInfo(mainReason, this.data);
                string json = JSON.Instance.ToJSON(info, false);

                // result
                string jsonResult = ServerCommunicationHelper.doAPICall("clientinfo", json);

                // Replaces the old block before it is checked, so a failed parse leaves
                // data.updateBlock null until the catch block rebuilds it.
                this.data.updateBlock = JSON.Instance.ToObject<UpdateBlock>(jsonResult);
            
                if (this.data.updateBlock == null)
                {
                    isUpdateBlockDownloaded = false;
                    throw new Exception("JSON failed to unpack data (UpdateBlock)!");
                }
                else
                {
                    isUpdateBlockDownloaded = true;

                    // This guarantees a Buynow section, which the OverrideStartupAndExitFlags call
                    // below dereferences without a null check.
                    AdjustBuyNowByLicense();

                    // Bit test, because TormeraIsClosing combines shutdownOfTormera with other
                    // reason flags.
                    if ((mainReason & ciReason.shutdownOfTormera) == ciReason.shutdownOfTormera)
                    {
                        // Marks the block as the exit block. FinishReporting then skips the
                        // emergency-update check, and the buy-now and additional dialogs use the
                        // exit rules.
                        this.hasUpdateBlockForEnd = true;
                        HackTheStructuresToForceModalAdvertisingDialogsAtExit();
                    }
                    this.data.licenseManager.OverrideStartupAndExitFlags(this.data.updateBlock.Buynow.BuynowAtStartup, this.data.updateBlock.Buynow.BuynowAtEnd);

                    if (this.actionRefreshButtons != null)
                    {
                        actionRefreshButtons();
                    }

                    // An exception from the refresh callback or the model update also lands in the
                    // catch block, which makes the report count as failed even though the block
                    // was stored.
                    updateWebDataModels();

                    return true; // signal good probably state
                }
            }
            catch (Exception ex)
            {
                // Also runs on failure, so even after a failed call data.updateBlock holds a block
                // with a license-adjusted Buynow section, and button readers do not hit the
                // missing-block path.
                AdjustBuyNowByLicense();
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "Error reporting to server: " + ex.Message);
                this.isInReporting = false;
                return false;
            }
        }

        /// <summary>
        /// Finishes a report after StartReporting succeeded, or after the background thread ends.
        /// It blocks the calling thread in 10 ms steps until reportingThread is null, so the block
        /// is complete before the flag is cleared. Then, except for an exit report, it shows the
        /// update dialog when the server marked it as an emergency update.
        /// </summary>
        private void FinishReporting()
        {
            using (new ScopedTraceNET("DialogAPI.FinishReporting"))
            {
                if (!this.isInReporting)
                {
                    // after unsuccessful first time StartReporting (we need this, i guess?)
                    Logger.Instance().DialogAPILog(LogLevels.logERROR, "Reporting result already processed, ignoring this call.");
                    return;
                }
                // After a synchronous ReportToServer no thread was started, so the loop exits at
                // once.
                while (this.reportingThread != null)
                {
                    Thread.Sleep(10);
                }
                Logger.Instance().DialogAPILog(LogLevels.logINFO, "Thread is exitted, or was never started.");
                this.isInReporting = false;

                // END REPORTING
                // BEGIN PROCESS WHAT YOU HAVE RECEIVED
                if (this.hasUpdateBlockForEnd == true)
                {
                    // no need to show it again at startup?
                    return;
                }

                BelsaTra.Utils.UIDispatcher.Invoke(() =>
                {
                    if (this.data.updateBlock != null &&
                        this.data.updateBlock.Update != null &&
                        this.data.updateBlock.Update.UpdateButtonState == (int)eUpdateAvailableResults.EmergencyUpdate)
                    {
                        // Counted as the startup window only when it was shown and startup is
                        // still running. ShowBuyNowDialog and ShowAdditionalDialog then skip their
                        // own startup windows.
                        if (PickAndShowDialog(ePickDialog.pickUpdate) && !isStartupTrioOver)
                        {
                            hadEmergencyUpdateAtStart = true;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Runs on the background thread. Clearing reportingThread afterwards is what releases the
        /// wait in FinishReporting, and this happens whether StartReporting succeeded or not.
        /// </summary>
        private void ThreadRun(object parameter)
        {
            StartReporting((ciReason)parameter, false);
            this.reportingThread = null;
        }

        /// <summary>
        /// Only sets the flag that TormeraIsClosing and PickAndShowDialog read; it does not report
        /// anything.
        /// </summary>
        public void WindowsShuttingDown()
        {
            this.isWindowsShuttingDown = true;
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "Windows is preparing to shutdown.");
        }

        /// <summary>
        /// Combines the reason flags for the exit report and sends it synchronously. Example: a
        /// user restart gives shutdownOfTormera | tormeraRestarting. During a Windows shutdown the
        /// result is shutdownOfTormera | osShuttingDown whatever restart says. shutdownByICE is
        /// added in either case when TormeraStatus reports it.
        /// </summary>
        public void TormeraIsClosing(bool restart)
        {
            string reason;
            ciReason mainReason = ciReason.shutdownOfTormera;
            if (this.isWindowsShuttingDown)
            {
                reason = "Windows shutdown";
                mainReason |= ciReason.osShuttingDown;
            }
            else
            {
                reason = restart ? "restart" : "close by user request";
                if (restart)
                {
                    mainReason |= ciReason.tormeraRestarting;
                }
            }
            if( TormeraStatus.Instance.IsShutDownByICE )
            {
                mainReason |= ciReason.shutdownByICE;
            }
            Logger.Instance().DialogAPILog(LogLevels.logINFO, "Tormera is closing. It's a " + reason + ". Reporting to server.");

            ReportToServer(mainReason);
        }

        /// <summary>
        /// Marks the additional dialog of an exit block as modal. It does nothing when the section,
        /// its description or its General part is missing.
        /// </summary>
        private void HackTheStructuresToForceModalAdvertisingDialogsAtExit()
        {
            if (this.data.updateBlock.AdditionalDlg != null &&
                this.data.updateBlock.AdditionalDlg.DialogDescription != null &&
                this.data.updateBlock.AdditionalDlg.DialogDescription.General != null)
            {
                this.data.updateBlock.AdditionalDlg.DialogDescription.General.modal = true;
            }
        }

        /// <summary>
        /// Makes sure a block with a Buynow section exists, creating empty ones as needed. It then
        /// replaces the server's button state with the license manager's adjustment, converting
        /// through EnumBuyNowButtonStateType and back to int.
        /// </summary>
        private void AdjustBuyNowByLicense()
        {
            if (this.data.updateBlock == null)
            {
                this.data.updateBlock = new UpdateBlock();
            }
            if (this.data.updateBlock.Buynow == null)
            {
                this.data.updateBlock.Buynow = new UpdateBlockBuynow();
            }
            this.data.updateBlock.Buynow.BuynowButtonState = (int)
                this.data.licenseManager.AdjustBuyNowStateByLicense((EnumBuyNowButtonStateType)this.data.updateBlock.Buynow.BuynowButtonState);
        }
        
        /// <summary>
        /// Reads the cached context menu on the UI thread so it does not race with report
        /// processing there; it returns null before init or before any block exists.
        /// </summary>
        public List<UpdateBlockContextMenu> GetContextMenu()
        {
            List<UpdateBlockContextMenu> retval = null;

            BelsaTra.Utils.UIDispatcher.Invoke(() =>
            {
                if (this.data != null && this.data.updateBlock != null)
                {
                    retval = this.data.updateBlock.ContextMenu;
                }
            });

            return retval;
        }

        /// <summary>
        /// Both after-close setters forward to the DialogManager on the UI thread; what the action
        /// does when a dialog closes is decided there.
        /// </summary>
        public void SetAfterCloseActionID(string actionID)
        {
            BelsaTra.Utils.UIDispatcher.Invoke(() =>
            {
                this.dlgManager.SetAfterCloseActionID(actionID);
            });
        }

        public void SetAfterCloseAction_UpdateTormera()
        {
            BelsaTra.Utils.UIDispatcher.Invoke(() =>
            {
                this.dlgManager.SetAfterCloseAction_UpdateTormera();
            });
        }

        /// <summary>
        /// Looks up an action object known to the DialogManager; the result can be passed to
        /// GetAction, which accepts null.
        /// </summary>
        public ActionIDObject getActionIDObject(string actionID)
        {
            return this.dlgManager.GetActionObjectByID(actionID);
        }

        /// <summary>
        /// Asks the server what to do for an action ID and carries it out on the UI thread. It
        /// returns true for DoNothing, Start_or_Show_Tormera, OpenBrowser and an accepted
        /// OpenDefaultBrowser, and the DialogManager's result for ShowDialogByDescription. The
        /// navigation and music-search types navigate but leave the result false, as do unknown
        /// types and any exception.
        /// </summary>
        public bool GetAction(ActionIDObject actionIDObject)
        {
            if (actionIDObject == null)
            {
                Logger.Instance().DialogAPILog(LogLevels.logINFO, "GetAction: null, ignored");
                return false;
            }

            Logger.Instance().DialogAPILog(LogLevels.logINFO, "GetAction: " + actionIDObject.uid + " (" + actionIDObject.source + ")");

            // A uid of "-1" is treated as "no action" and never sent to the server.
            if (actionIDObject.uid == "-1")
            {
                Logger.Instance().DialogAPILog(LogLevels.logINFO, "GetAction: uid is -1, ignored");
                return false;
            }

            if (InternetStatus.Instance.NoInternetAvailable)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "AFAIK internet connection is down. Nothing I can do.");
                return false;
            }

            if (this.data == null)
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "GetAction before init. Ignored.");
                return false;
            }

            bool retValue = false;

            UIDispatcher.Invoke(() =>
            {
                try
                {
                    GetActionData getActionData = new GetActionData();
                    getActionData.ActionID = actionIDObject;
                    // As in featureUnavailable, the client info always reports normalStartup here.
                    getActionData.ClientInfo = new CClientInfo(ciReason.normalStartup, data);

                    string json = JSON.Instance.ToJSON(getActionData, false);
                    string jsonResult = ServerCommunicationHelper.doAPICall("getaction", json);

                    ActionDescriptionObject actionDescriptorObject = JSON.Instance.ToObject<ActionDescriptionObject>(jsonResult);
                    if (actionDescriptorObject == null)
                    {
                        throw new Exception("JSON failed to unpack data (GetAction)!");
                    }

                    {
                        switch ((eActionDescription_Type)actionDescriptorObject.type)
                        {
                            case eActionDescription_Type.DoNothing:
                                {
                                    retValue = true;
                                    break;
                                }
                            case eActionDescription_Type.Start_or_Show_Tormera:
                                {
                                    this.data.dialogLauncher.Start_or_Show_Tormera();
                                    retValue = true;
                                    break;
                                }
                            case eActionDescription_Type.OpenBrowser:
                                {
                                    IxroVex.Utils.BrowsingHelper.openUrl(actionDescriptorObject.targetUrl);
                                    retValue = true;
                                    break;
                                }
                            case eActionDescription_Type.OpenDefaultBrowser:
                                {
                                    // Process.Start hands the string to the operating system
                                    // shell, so only absolute http or https addresses from the
                                    // server are opened here.
                                    if (IsWebUrl(actionDescriptorObject.targetUrl))
                                    {
                                        System.Diagnostics.Process.Start(actionDescriptorObject.targetUrl);
                                        retValue = true;
                                    }
                                    else
                                    {
                                        Logger.Instance().DialogAPILog(LogLevels.logERROR, "DialogAPI.GetAction: OpenDefaultBrowser targetUrl is not a web address: " + actionDescriptorObject.targetUrl);
                                    }
                                    break;
                                }
                            case eActionDescription_Type.ShowDialogByDescription:
                                {
                                    retValue = this.dlgManager.ShowDialog(actionDescriptorObject.DialogDescription);
                                    break;
                                }
                            case eActionDescription_Type.BroadcastNavigation:
                                {
                                    if (actionDescriptorObject.BroadcastNavigation != null)
                                    {
                                        // The target type from the server is checked before
                                        // navigating; an invalid type is only logged.
                                        if (ValidateJsonHelper.IsNavigationTargetTypeValid(actionDescriptorObject.BroadcastNavigation.NavigationTargetType))
                                        {
                                            navigateToItem(actionDescriptorObject.BroadcastNavigation);
                                        }
                                        else
                                        {
                                            Logger.Instance().DialogAPILog(LogLevels.logFATAL, "DialogAPI.GetAction: BroadcastNavigation.NavigationTargetType is not valid: " + actionDescriptorObject.BroadcastNavigation.NavigationTargetType);
                                        }
                                    }
                                    else
                                    {
                                        Logger.Instance().DialogAPILog(LogLevels.logERROR, "DialogAPI.GetAction: ActionDescriptionObject.BroadcastNavigation is null");
                                    }
                                    break;
                                }
                            case eActionDescription_Type.MusicSearchArtist:
                                {
                                    if (actionDescriptorObject.MusicSearchArtist != null)
                                    {
                                        navigateToItem(actionDescriptorObject.MusicSearchArtist);
                                    }
                                    else
                                    {
                                        Logger.Instance().DialogAPILog(LogLevels.logERROR, "DialogAPI.GetAction: ActionDescriptionObject.MusicSearchArtist is null");
                                    }
                                    break;
                                }
                            case eActionDescription_Type.MusicSearchArtistTrack:
                                {
                                    if (actionDescriptorObject.MusicSearchArtistTrack != null)
                                    {
                                        navigateToItem(actionDescriptorObject.MusicSearchArtistTrack);
                                    }
                                    else
                                    {
                                        Logger.Instance().DialogAPILog(LogLevels.logERROR, "DialogAPI.GetAction: ActionDescriptionObject.MusicSearchArtistTrack is null");
                                    }
                                    break;
                                }
                            case eActionDescription_Type.MusicSearchCompilation:
                                {
                                    if (actionDescriptorObject.MusicSearchCompilation != null)
                                    {
                                        navigateToItem(actionDescriptorObject.MusicSearchCompilation);
                                    }
                                    else
                                    {
                                        Logger.Instance().DialogAPILog(LogLevels.logERROR, "DialogAPI.GetAction: ActionDescriptionObject.MusicSearchCompilation is null");
                                    }
                                    break;
                                }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance().DialogAPILog(LogLevels.logERROR, "Error in GetAction: " + ex.Message);
                }
            });

            return retValue;
        }

        /// <summary>
        /// True only for a non-empty absolute URI whose scheme is http or https. Relative paths,
        /// file URIs and any other scheme return false.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return !string.IsNullOrEmpty(url)
                && Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Picks the tab from the item's type: a BroadcastNavigation supplies its own tab, a
        /// MusicSearchItem its audio tab, and anything else goes out with
        /// ETabButtonsSelection.none. The item itself is passed on unchanged.
        /// </summary>
        private void navigateToItem(object item)
        {
            ETabButtonsSelection navigateTarget = ETabButtonsSelection.none;
            if (item is BroadcastNavigation)
            {
                navigateTarget = (item as BroadcastNavigation).getTormeraTab();
            }
            else if (item is MusicSearchItem)
            {
                navigateTarget = (item as MusicSearchItem).getAudialTab();
            }
            NavigateToItemFromOtherTab(navigateTarget, item, null);
        }

        /// <summary>
        /// Wraps a music-search item in the matching proposal type; an item of any other type gives
        /// null.
        /// </summary>
        public static SearchProposalItem createSearchProposal(MusicSearchItem item)
        {
            if (item is MusicSearchArtist)
            {
                return new ArtistProposal(item as MusicSearchArtist);
            }
            else if (item is MusicSearchArtistTrack)
            {
                return new ArtistTrackProposal(item as MusicSearchArtistTrack);
            }
            else if (item is MusicSearchCompilation)
            {
                return new CompilationProposal(item as MusicSearchCompilation);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The whole URL is lower-cased before matching, so the returned ID is lower-case too.
        /// Example: "Action:AbC12" gives true and "abc12". A URL without the prefix gives false and
        /// an empty ID, and url must not be null.
        /// </summary>
        public static bool parseActionUrl(string url, out string actionID)
        {
            string loweredUrl = url.ToLower();
            if (loweredUrl.StartsWith(DialogAPI.actionUrlPrefix))
            {
                actionID = loweredUrl.Substring(DialogAPI.actionUrlPrefix.Length);
                return true;
            }
            else
            {
                actionID = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Both activity methods forward to the delay handler only when it exists and reports
        /// itself initialised; otherwise the call is silently dropped.
        /// </summary>
        public void NotifyAfterActivity(Action actionToTake, bool autoStopTimer = true)
        {
            if (this.data != null && this.data.delayHandler != null)
            {
                if (this.data.delayHandler.isInited)
                {
                    this.data.delayHandler.NotifyAfterActivity(actionToTake, autoStopTimer);
                }
            }
        }

        public void StopNotifyingAfterActivity()
        {
            if (this.data != null && this.data.delayHandler != null)
            {
                if (this.data.delayHandler.isInited)
                {
                    this.data.delayHandler.StopNotifyingAfterActivity();
                }
            }
        }

        /// <summary>
        /// Size and position data arrive untyped and are cast with "as", so an object of the wrong
        /// type reaches the DialogManager as null instead of throwing.
        /// </summary>
        public void DoProprietaryWindowPositioning(Window wnd, object sizeData, object positionData, bool isFrameless)
        {
            if (this.dlgManager != null && wnd != null)
            {
                this.dlgManager.SizeAndPositionWindow(wnd, sizeData as DialogSize, positionData as DialogPos, isFrameless);
            }
        }

        /// <summary>
        /// A missing data object, block or Buynow section each gives false. After StartReporting
        /// has run, AdjustBuyNowByLicense has normally created a Buynow section, so true does not
        /// by itself mean the server sent one.
        /// </summary>
        public bool UpdateBlockHasBuyNow()
        {
            if (this.data == null)
            {
                return false;
            }
            if (this.data.updateBlock == null)
            {
                return false;
            }
            if (this.data.updateBlock.Buynow == null)
            {
                return false;
            }
            return true;
        }

        public bool CanShowBuyNowContext { set; get; }

        /// <summary>
        /// Builds the StashPC buy-now URL from the configured base address. If that address already
        /// has a '?', the parameters are joined with '&amp;'; otherwise '?' starts the query. The
        /// regtype is taken from the first entry of the sorted license list.
        /// </summary>
        void StashPC_BuyNow(int feature)
        {
            string delim = this.data.rsConfig.getCommonConfig().getStashBuyNowURL().Contains("?") ? "&" : "?";
            string url = this.data.rsConfig.getCommonConfig().getStashBuyNowURL() + delim + "aid=" + ConfigUpdate.Instance.AffiliateId + "&feature=" + feature.ToString() + "&regtype=" + this.data.licenseManager.getLicensesDetailedListSorted()[0].regtype.ToString();

            this.dlgManager.ShowStashimiIAMDialog(url);
        }

        /// <summary>
        /// Pushes the current block's web sections into the data models. With no data or block, all
        /// four models are cleared. When the block has no MusicZoomInfo, the music-zoom model keeps
        /// its previous data, whereas the other three take whatever the block holds, null included.
        /// </summary>
        public void updateWebDataModels()
        {
            if (this.data != null && this.data.updateBlock != null)
            {
                mainWndFooterWebCtrlDataModel.Data = this.data.updateBlock.FooterInfo;
                dashboardProposalsWebCtrlDataModel.Data = this.data.updateBlock.DashboardInfo;
                tormeraAppsTabWebCtrlDataModel.Data = this.data.updateBlock.AppAdInfo;

                if (this.data.updateBlock.MusicZoomInfo != null)
                {
                    musicZoomWebCtrlDataModel.Data = new UpdateBlockWebCtrl
                    {
                        DialogDescription = this.data.updateBlock.MusicZoomInfo.DialogDescription
                    };
                }
            }
            else
            {
                mainWndFooterWebCtrlDataModel.Data = null;
                dashboardProposalsWebCtrlDataModel.Data = null;
                tormeraAppsTabWebCtrlDataModel.Data = null;
                musicZoomWebCtrlDataModel.Data = null;
            }
        }
    }
}
