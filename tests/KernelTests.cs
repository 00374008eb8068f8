/*
 * Checks the program's start-up and infrastructure through their entry points. Topics are the
 * component host's initialize, notify and start sequence, activity LEDs, the internet-status
 * switch, importing an older version's registry and data folder, the installer's pipe and setup
 * settings, the settings classes, and the login manager. Also covered are the debug window's call
 * list, the feedback survey address and the tray notifier's autostart entry. Before every test the
 * constructor points Config at dataDir's settings.json and registers all values. Shared
 * singletons, callbacks, PATH and registry values that a test changes are put back in finally
 * blocks so later tests see them unchanged.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using ManagedConfig;
using ManagedInterfaces;
using Microsoft.Win32;
using Xunit;
using static IxroVex.Tests.ProgramStart;

namespace IxroVex.Tests
{
    /// <summary>The program's start, its settings classes and its infrastructure jobs.</summary>
    public class KernelTests : ProgramDataTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this setup runs before each one.
        /// </summary>
        public KernelTests()
        {
            Config.FilePath = Path.Combine(dataDir, "settings.json");
            RSConfigWrapper.RegisterAllConfigValues(); // as the start does before any value is read
        }

        static void Until(Func<bool> condition)
        {
            // Checks the condition up to 100 times, 50 ms apart (about 5 s), then asserts it once
            // more. A condition that never holds therefore fails the test instead of hanging it;
            // one that holds on the third check returns after about 100 ms.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void TheStartDrivesEveryComponentOfItsListAndOneFailingComponentDoesNotStopTheOthers()
        {
            // The licence manager and the equalizer logic are kept here and restored in finally,
            // so whatever the start assigns to them does not reach later tests.
            var licences = LicensesManager.Instance;
            var equalizer = EqualizerDataModel.Instance.EqualizerBusinessLogic;
            // The post-processing queue is disposed when the test ends. It is handed to the
            // components through TormeraInterfaces, which is how 509 and 510 can find it.
            using (var queue = new PostProcessing.PostProcessingQueue())
            {
                try
                {
                    // IxroVexKernel.prepare + InitBusinessLogicInDlls, without the parts that need WPF (login, validator)
                    var host = new TormeraComponentsHost(IxroVexComponents.CreateAll());
                    var interfaces = new TormeraInterfaces(RSConfigWrapper.Instance, null, TormeraLicenseManager.Initialize(), null, queue);
                    // The calls follow the kernel's order: initialize all, tell them
                    // AllComponentsInitialized, then start all.
                    host.initializeAll(new TormeraSettings(RSConfigWrapper.Instance, false), interfaces, false);
                    host.notifyAll(ETormeraNotifications.AllComponentsInitialized);
                    host.startAll();

                    // The host keeps the components in the order CreateAll gives them.
                    Assert.Equal(new[] { "RadioTormeraComponent", "SearchTormeraComponent", "PlayerTormeraComponent", "TVProgramsTormeraComponent",
                        "PodcastTormeraComponent", "DVDRipTormeraComponent", "CaptureTormeraComponent", "DashboardTormeraComponent" },
                        host.Components.Select(c => c.GetType().Name));
                    // under Mono the areas whose business logic holds WPF types fail; the ones after them are still created
                    var podcast = host.getComponent<Podcast.PodcastTormeraComponent>().getBusinessLogic();
                    Assert.NotNull(podcast);
                    Assert.Same(podcast, ItemDisplayAndPlayerBusinessLogic.Instance.PodcastBusinessLogic);
                    Assert.Same(queue, AllSubscribedPodcasts.Instance.postProcessing); // the kernel's post-processing reached the podcasts
                    Assert.NotNull(queue.PodcastDownloadUrlResolver); // and the player component
                    // Failures holds one text per component that failed; none of them may name the
                    // podcast component.
                    Assert.All(host.Failures, f => Assert.DoesNotContain("PodcastTormeraComponent", f));
                }
                finally
                {
                    LicensesManager.Instance = licences;
                    EqualizerDataModel.Instance.EqualizerBusinessLogic = equalizer;
                }
            }
        }

        /// <summary>A component whose start task goes on on the UI thread, as the search component's does.</summary>
        class StartsOnTheUIThread : ITormeraComponent
        {
            /// <summary>
            /// The task is kept so the test can wait for it once the UI thread is free again.
            /// </summary>
            public System.Threading.Tasks.Task Started;
            public void initializeComponent(ITormeraSettings settings) { }
            public void getInterfaces(InterfacesCollector collector) { }
            public bool initializeBussinessLogic(ITormeraInterfaces interfaces, bool appWasStartedByICE) => true;
            /// <summary>
            /// BeginInvoke queues an empty action on the UI thread. The returned task completes
            /// only after that thread has run it.
            /// </summary>
            public System.Threading.Tasks.Task startUp() => Started = UIDispatcher.BeginInvoke(() => { });
            public void onNotificationFromKernel(ETormeraNotifications notification) { }
            public void uninitializeComponent() { }
            public IComponentThreadSafeOperations getComponentThreadSafeOperations() => null;
        }

        [Fact]
        public void TheStartOnTheUIThreadReturnsAtOnceAlthoughAComponentsStartTaskNeedsThatThread()
        {
            var component = new StartsOnTheUIThread();
            var host = new TormeraComponentsHost(new ITormeraComponent[] { component });
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // startAll runs on the UI thread here. If it waited for the component's task, it would
            // block the very thread the task needs, so a return within 5 s shows that it does not
            // wait.
            UIDispatcher.Invoke(host.startAll); // App.OnStartup runs the start on the UI thread
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
            Assert.True(component.Started.Wait(5000)); // and the task ends once the thread is free
        }

        [Fact]
        public void ActivityLedsFollowTheRunningActionsOfEachTabAndStopAllIsOfferedWhileAnyWaitsOrRuns()
        {
            var handler = AllActionsActivityStatesHandler.Instance;
            // One active action on the radio tab, and passive actions on the podcast tab and on
            // Broadcasts.
            ITormeraAction recording = TormeraActionsMaster.Instance.registerActiveAction(ETabButtonsSelection.BUTTON_RADIO, "recording");
            ITormeraAction download = TormeraActionsMaster.Instance.registerPassiveAction(ETabButtonsSelection.btnPodcast, "download");
            ITormeraAction waiting = TormeraActionsMaster.Instance.registerPassiveAction(ETabButtonsSelection.Broadcasts, "waiting"); // alias of the radio tab
            try
            {
                var radio = handler.getTabIconStates(ETabButtonsSelection.btnRadio);
                var podcasts = handler.getTabIconStates(ETabButtonsSelection.BUTTON_PODCASTS);
                // A running passive action turns the tab yellow and enables stop-all.
                // IsAnyActionRunning stays false because only active actions count for it.
                download.setActionStatus(true);
                Assert.Equal(ELedState.YellowState, podcasts.LedState);
                Assert.True(handler.IsStopAllEnabled);
                Assert.False(handler.IsAnyActionRunning);

                waiting.setActionStatus(true);
                recording.setActionStatus(true);
                // The radio tab now has a running active and a running passive action, and it
                // shows green.
                Assert.Equal(ELedState.GreenState, radio.LedState); // an active action outranks a passive one
                Assert.True(handler.IsAnyActionRunning);
                Assert.Equal(ELedState.YellowState, podcasts.LedState);
                // Unregistering a running action removes its share of the state: radio drops back
                // to yellow from the passive action, and nothing counts as running.
                recording.unregisterAction(); // unregistered while running
                Assert.Equal(ELedState.YellowState, radio.LedState);
                Assert.False(handler.IsAnyActionRunning);

                waiting.setActionStatus(false);
                download.setActionStatus(false);
                Assert.Equal(ELedState.None, podcasts.LedState);
                Assert.Equal(ELedState.None, radio.LedState);
                // With every action stopped both LEDs go out and stop-all is no longer offered.
                Assert.False(handler.IsStopAllEnabled);
            }
            finally
            {
                // The recording action was already unregistered in the test, so only the other two
                // are removed here.
                download.unregisterAction();
                waiting.unregisterAction();
            }
        }

        [Fact]
        public void GoingOfflineDisablesTheInternetTabsAndComingBackRunsTheReconnectActions()
        {
            // (other tests' sessions also set the status in the background: states are read on the UI thread, where it changes)
            var status = InternetStatus.Instance;
            // A web control model is registered as a tab that depends on the internet, so its
            // IsEnabled follows the status.
            var tab = new Dialog_API.WebCtrlDataModel();
            int reconnects = 0;
            // The reconnect action stays registered after the test, so this flag is cleared in
            // finally to make it inert.
            bool active = true;
            status.addInternetDependingTab(tab);
            status.addInternetReconnectedAction(() => { if (active) reconnects++; });
            try
            {
                status.NoInternetAvailable = true;
                // The change reaches the tab on the UI thread, so it is polled there.
                Until(() => UIDispatcher.Invoke(() => status.NoInternetAvailable && !tab.IsEnabled));

                status.DontSetNoInternetFlag_LoginInProgress = true; // a sign-in in progress: changes are dropped
                bool before = UIDispatcher.Invoke(() => status.NoInternetAvailable);
                // The value is flipped while a sign-in is marked as in progress, and the check
                // after the dispatched step expects it unchanged.
                status.NoInternetAvailable = !before;
                UIDispatcher.BeginInvoke(() => { }).Wait(); // after the setter's own step
                Assert.Equal(before, status.NoInternetAvailable);
                status.DontSetNoInternetFlag_LoginInProgress = false;

                status.NoInternetAvailable = false;
                // Going back online runs the reconnect action and enables the tab again.
                Until(() => UIDispatcher.Invoke(() => reconnects >= 1 && !status.NoInternetAvailable && tab.IsEnabled));
            }
            finally
            {
                active = false;
                // Clears the sign-in flag first so the reset to online is not dropped, then waits
                // for the setter's dispatched step.
                status.DontSetNoInternetFlag_LoginInProgress = false;
                status.NoInternetAvailable = false;
                UIDispatcher.BeginInvoke(() => { }).Wait();
            }
        }

        [Fact]
        public void AnOlderVersionsSettingsAndUserDataAreTakenOverWithoutItsInstallationValues()
        {
            // A fresh GUID key under HKCU keeps parallel or earlier runs apart.
            string root = @"HKEY_CURRENT_USER\Software\IxroVexTests\" + Guid.NewGuid().ToString("N");
            // Registry.CurrentUser takes paths without the hive name, so the prefix is cut off.
            string sub = root.Substring(@"HKEY_CURRENT_USER\".Length);
            try
            {
                // The old version's layout: a Common key with a language, a skin name and a nested
                // Window key, plus a Player key.
                using (var common = Registry.CurrentUser.CreateSubKey(sub + @"\old\Common"))
                {
                    common.SetValue("Language", "de");
                    common.SetValue("CurrentSkinName", "OldSkin"); // belongs to the old installation
                    using (var nested = common.CreateSubKey("Window")) nested.SetValue("Left", 12, RegistryValueKind.DWord);
                }
                using (var player = Registry.CurrentUser.CreateSubKey(sub + @"\old\Player")) player.SetValue("Volume", 80, RegistryValueKind.DWord);

                // the start's -importregistryfrom:<old root> (IxroVexKernel.importFromOlderVersion): into the settings
                ImportFromOlderVersion.importRegistryValues(root + @"\old", "USER");
                Assert.Equal("de", CommonConfig.Instance.Language);
                Assert.NotEqual("OldSkin", CommonConfig.Instance.CurrentSkinName); // belongs to the new installation
                Assert.Equal(12, Config.Instance.GetInt("USER.Common.Window.Left"));
                Assert.Equal(80, Config.Instance.GetInt("USER.Player.Volume"));
            }
            finally
            {
                // Passing false means a key that is already gone does not throw.
                Registry.CurrentUser.DeleteSubKeyTree(sub, false);
                // The shared parent key is removed only when nothing else is left under it, so
                // other runs' keys survive.
                using (var tests = Registry.CurrentUser.OpenSubKey(@"Software\IxroVexTests"))
                    if (tests != null && tests.SubKeyCount == 0 && tests.ValueCount == 0) Registry.CurrentUser.DeleteSubKey(@"Software\IxroVexTests");
            }

            // the start's -importfrom:<old data folder>
            string old = Path.Combine(dataDir, "old"), now = Path.Combine(dataDir, "new");
            Directory.CreateDirectory(Path.Combine(old, "Wishlists"));
            Directory.CreateDirectory(Path.Combine(old, "MusicOrganizer"));
            File.WriteAllText(Path.Combine(old, "Wishlists", "w1.json"), "wishes");
            File.WriteAllText(Path.Combine(old, "MusicOrganizer", "devices.xml"), "<devices/>");
            File.WriteAllText(Path.Combine(old, "MusicOrganizer", "Rules.xml"), "<rules/>");
            // Only the files of the old data folder are copied into the new one, and their
            // contents are checked one by one.
            ImportFromOlderVersion.importFiles(old, now);
            Assert.Equal("wishes", File.ReadAllText(Path.Combine(now, "Wishlists", "w1.json")));
            Assert.Equal("<devices/>", File.ReadAllText(Path.Combine(now, "MusicOrganizer", "devices.xml")));
            Assert.Equal("<rules/>", File.ReadAllText(Path.Combine(now, "MusicOrganizer", "Rules.xml")));
            Assert.False(File.Exists(Path.Combine(now, "MusicOrganizer", "modb.sqlite")));
            Assert.Equal(Path.Combine(old, "AudioCutterCore"), ImportFromOlderVersion.PreviousVersionRippingBuffersFolder); // the radio's old buffers
        }

        [Fact]
        public void TheWaitingInstallerIsToldThatTheProgramIsReady()
        {
            // The test plays the installer: a pipe server under the name the program connects to.
            using (var installer = new System.IO.Pipes.NamedPipeServerStream("TormeraSetupNamedPipe", System.IO.Pipes.PipeDirection.InOut))
            {
                // The server starts waiting before initCommunicator, so the program's connect has
                // a listener to reach.
                var connected = installer.WaitForConnectionAsync();
                Installer.initCommunicator();
                Assert.True(connected.Wait(5000));
                // The read is started before the signal, so the "READY" line written by
                // signalExitInstaller is received.
                var line = new StreamReader(installer).ReadLineAsync();
                Installer.signalExitInstaller();
                Assert.True(line.Wait(5000));
                Assert.Equal("READY", line.Result);
            }
        }

        [Fact]
        public void TheInstallersSettingsAreAppliedOnceAndItsLicenceKeyIsRefusedLikeAnyOther()
        {
            var licences = LicensesManager.Instance;
            try
            {
                // The settings are comma-separated key=value pairs. The pair a=b=c, with an
                // unknown key and a second '=', does not keep the others from being applied.
                CommonConfig.Instance.TormeraSetupSettings = "Language=fr,AffiliateID=aff-7,PartnerID=p-3,InstallerLicense=KEY-1234,FreeForAccount=1,a=b=c";
                Assert.True(Installer.checkAndApplyTormeraSetupSettings());
                Assert.Equal("fr", CommonConfig.Instance.Language);
                Assert.Equal("aff-7", ConfigUpdate.Instance.AffiliateId);
                Assert.Equal("p-3", ConfigUpdate.Instance.PartnerId);
                // FreeForAccount=1 marks the installation as free for an account and removes the
                // need for the activation dialog.
                Assert.True(ConfigUpdate.Instance.IsFreeForAccount);
                Assert.False(ConfigUpdate.Instance.IsProductActivationDialogNeeded);
                // A second call returns false, so the same setup settings are not applied twice.
                Assert.False(Installer.checkAndApplyTormeraSetupSettings()); // applied once

                // The current manager is cleared so that Initialize builds a new one.
                LicensesManager.Instance = null;
                TormeraLicenseManager manager = TormeraLicenseManager.Initialize(); // registers the installer's key
                Assert.True(manager.IsDemoLicense());
                // The installer's key is refused like any other: the licence stays a demo with no
                // products.
                Assert.Empty(manager.getLicensedProducts());
            }
            finally
            {
                // The installer's key is cleared so that later Initialize calls in other tests do
                // not register it.
                TormeraSetupData.Instance.InstallerLicense = null;
                LicensesManager.Instance = licences;
            }
        }

        [Fact]
        public void SettingsClassesKeepTheAnonymousAccountAndTheHiddenTabsWhateverSpellingOfTheTab()
        {
            string anonymous = CommonConfig.Instance.getAnonymousLoginUsername();
            Assert.False(string.IsNullOrEmpty(anonymous));
            Assert.Equal(anonymous, new CommonConfig().getAnonymousLoginUsername()); // created once, kept for the installation
            CommonConfig.Instance.setLoginUsername("carol");
            Assert.Equal("carol", new CommonConfig().LoginUsername); // the old login's form and the new one's name meet

            // Hiding btnRadio also hides BUTTON_RADIO and Broadcasts, which share one setting,
            // while the podcast tab stays visible.
            VisibleTabsConfig.Instance.SetTabHidden(ETabButtonsSelection.btnRadio.ToString(), true);
            Assert.True(VisibleTabsConfig.Instance.GetTabHidden(ETabButtonsSelection.BUTTON_RADIO.ToString()));
            Assert.True(VisibleTabsConfig.Instance.GetTabHidden(ETabButtonsSelection.Broadcasts.ToString()));
            Assert.False(VisibleTabsConfig.Instance.GetTabHidden(ETabButtonsSelection.BUTTON_PODCASTS.ToString()));
            Assert.True(VisibleTabsConfig.Instance.IsKeyMine("USER.VisibleTabs." + ETabButtonsSelection.BUTTON_RADIO)); // the kernel refreshes the tabs on it
            Assert.False(VisibleTabsConfig.Instance.IsKeyMine(CommonConfig.key_Language));

            // A new VisibleTabsConfig is a copy of the current values.
            var snapshot = new VisibleTabsConfig();
            Assert.True(snapshot.GetTabHidden(ETabButtonsSelection.BUTTON_RADIO.ToString()));
            // ResetToDefaults changes only that copy; SaveToConfig is what writes it through to
            // the shared instance.
            snapshot.ResetToDefaults();
            Assert.True(VisibleTabsConfig.Instance.GetTabHidden(ETabButtonsSelection.BUTTON_RADIO.ToString())); // not before it is saved
            snapshot.SaveToConfig();
            Assert.False(VisibleTabsConfig.Instance.GetTabHidden(ETabButtonsSelection.BUTTON_RADIO.ToString()));
        }

        [Fact]
        public void TheTenArtistsUsedLastAreKeptMostRecentFirstAcrossARestart()
        {
            // The static list is kept and restored in finally, because the test overwrites it.
            var before = TormeraConcept.lastUsedArtists.ToList();
            try
            {
                // Twelve names, newline-separated with a trailing newline; init keeps only the
                // first ten (A1 to A10).
                CommonConfig.Instance.setLastUsedArtists(string.Join("\n", Enumerable.Range(1, 12).Select(i => "A" + i)) + "\n");
                TormeraConcept.init(RSConfigWrapper.Instance); // the kernel's start
                Assert.Equal(10, TormeraConcept.lastUsedArtists.Count);
                TormeraConcept.setNewTormeraConcept(new TormeraConcept_Artist("A3", "uid-3")); // chosen again
                TormeraConcept.setNewTormeraConcept(new TormeraConcept_Artist("New", "uid-n"));
                TormeraConcept.save(RSConfigWrapper.Instance); // the kernel's exit
                // A3 moves to the front and New goes before it. A10 falls off the end, leaving
                // New, A3, A1, A2, A4 to A9, written newline-separated.
                Assert.Equal("New\nA3\nA1\nA2\nA4\nA5\nA6\nA7\nA8\nA9", new CommonConfig().LastUsedArtists);
            }
            finally
            {
                TormeraConcept.resetCurrentTormeraConcept();
                TormeraConcept.lastUsedArtists.Clear();
                TormeraConcept.lastUsedArtists.AddRange(before);
            }
        }

        [Fact]
        public void TheLoginManagerSignsInOnlyFromTheAnonymousAccountAndTheNextStartSignsInWithTheSavedAccount()
        {
            StartProgram();
            var changes = new ConcurrentQueue<bool>();
            Action<bool> onChange = changes.Enqueue;
            TormeraLoginManager.Instance.TormeraAccountChanged += onChange;
            try
            {
                Assert.True(TormeraSession.Instance.CurrentAccount.IsAnonymous);
                // Signing in from the anonymous account succeeds and raises TormeraAccountChanged
                // once with true.
                Assert.True(TormeraLoginManager.Instance.logIn(new TormeraLoginAccount("alice", "secret")));
                Assert.Equal(new[] { true }, changes); // listeners told, keeping the synchronised data
                Assert.Equal("alice", CommonConfig.Instance.LoginUsername);
                // The session id is kept to prove below that the refused sign-in leaves this
                // session in place.
                string aliceSession = TormeraServerBaseAPI.GetCurrentSession().TormeraSessionID;

                Assert.False(TormeraLoginManager.Instance.logIn(new TormeraLoginAccount("bob", "pw"))); // sign out first
                Assert.Equal(aliceSession, TormeraServerBaseAPI.GetCurrentSession().TormeraSessionID);

                // The saved account holds the password, which the next start needs to sign in
                // again.
                Assert.Equal("secret", Assert.IsType<TormeraLoginAccount>(TormeraLoginManager.readAccountFromRegistry()).Password);
                // Switching back to the anonymous account stands for the end of this run;
                // firstLogin then reads the saved account.
                TormeraSession.Instance.createNewSession(TormeraSession.Instance.AnonymousAccount, true, null, TormeraSessionBase.NewSessionRequestReason.AccountChange);
                TormeraLoginManager.Instance.firstLogin(); // as at the next start
                Assert.Equal("alice", TormeraSession.Instance.CurrentAccount.Username);
            }
            finally
            {
                TormeraLoginManager.Instance.TormeraAccountChanged -= onChange;
                // The test ends on the anonymous account so later tests start from it.
                TormeraSession.Instance.createNewSession(TormeraSession.Instance.AnonymousAccount, true, null, TormeraSessionBase.NewSessionRequestReason.AccountChange);
            }
        }

        [Fact]
        public void SavedFacebookAccountsAreReadBackAsSuchAndUsernamesWithSyncSeparatorsAreRefused()
        {
            Assert.Null(TormeraLoginManager.readAccountFromRegistry()); // nobody signed in: the anonymous account
            CommonConfig.Instance.LoginUsername = "dave";
            CommonConfig.Instance.LoginPassword = "facebook_tok1"; // the old login's way of saving a Facebook account
            // A password with the "facebook_" prefix is read back as that kind of account, with
            // the text after the prefix as its token ("facebook_tok1" gives "tok1").
            Assert.Equal("tok1", Assert.IsType<FacebookLoginAccount>(TormeraLoginManager.readAccountFromRegistry()).FbAuthToken);
            CommonConfig.Instance.FbAuthToken = "tok2";
            // Once FbAuthToken is set, it wins over the token in the password.
            Assert.Equal("tok2", Assert.IsType<FacebookLoginAccount>(TormeraLoginManager.readAccountFromRegistry()).FbAuthToken);

            var login = TormeraLoginManager.Instance;
            Assert.True(login.isValidUsername("eve.smith@example.org"));
            // Empty and null names are refused, and so are names containing ':', '\' or '/'.
            Assert.All(new[] { "", null, "a:b", @"a\b", "a/b" }, name => Assert.False(login.isValidUsername(name)));
        }

        [Fact]
        public void TheDebugWindowListsEachServerCallLinkedToItsAnswerAndKeepsOnlyTheNewestWhenLimited()
        {
            StartProgram();
            var vm = IxroVex.DebuggingTool.DebugWindowVm.Instance;
            vm.Initialize(); // as the start does with -debugwindow
            try
            {
                // ApiCalls is only touched on the UI thread in this test, the thread where the
                // window's list lives.
                UIDispatcher.Invoke(() => vm.ApiCalls.Clear());
                var home = BroadcastAPI.navigateHome("radio", null);
                home.Request();
                Assert.Null(home.Error);
                // Finds the request item (not the response) for the radio home call.
                Func<IxroVex.DebuggingTool.DebugWindowVm.ApiItem> request = () => vm.ApiCalls.FirstOrDefault(i => !i.IsResponse && i.Path == "/broadcast/radio/home");
                // The answer is linked to its request asynchronously, so the link is polled for.
                Until(() => UIDispatcher.Invoke(() => request()?.LinkedItem != null));
                UIDispatcher.Invoke(() =>
                {
                    var asked = request();
                    var answer = asked.LinkedItem;
                    // The request shows -1 and the answer 200. Each points to the other and both
                    // share one Id.
                    Assert.Equal(-1, asked.Return);
                    Assert.Equal(200, answer.Return);
                    Assert.Same(asked, answer.LinkedItem);
                    Assert.Equal(asked.Id, answer.Id);
                    Assert.Contains("Rockwave FM", answer.Text);
                    var newest = vm.ApiCalls.Last();
                    // Lowering the limit trims the list at once, dropping the oldest items first.
                    vm.MaxNrOfItems = 1;
                    Assert.Same(newest, Assert.Single(vm.ApiCalls)); // the oldest go first
                });
            }
            finally
            {
                // DebugInfoAction is cleared so later server calls stop feeding the window, and
                // the limit and list are reset for other tests.
                TormeraServerBaseAPI.DebugInfoAction = null;
                UIDispatcher.Invoke(() => { vm.MaxNrOfItems = 1000; vm.ApiCalls.Clear(); });
            }
        }

        [Fact]
        public void UserFeedbackOpensTheSurveyInTheLanguageWithTheLicenceStateAndWithoutBlankParameters()
        {
            // the browser: BrowserHelper runs xdg-open outside Windows; a script of that name on PATH keeps the address
            string bin = Path.Combine(dataDir, "bin"), opened = Path.Combine(dataDir, "opened.txt");
            Directory.CreateDirectory(bin);
            // A script named xdg-open writes its first argument, the address, into opened.txt;
            // chmod makes it executable.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\nprintf '%s' \"$1\" > '" + opened + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            var licences = LicensesManager.Instance;
            // bin is put first on PATH so this script is found before any real xdg-open.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                // IxroVexKernel.prepare
                Feedback.InitInstance(new TormeraInterfaces(RSConfigWrapper.Instance, null, TormeraLicenseManager.Initialize(), null, null));
                FeedbackConfig.Instance.Url_UserFeedback = "http://127.0.0.1:1/survey?src=app";
                // A blank token counts as absent and is left out of the address (see 855).
                FeedbackConfig.Instance.SurveyToken = " ";
                Feedback.Instance.TriggerUserTriggeredFeedback(); // the help menu's feedback entry
                Until(() => File.Exists(opened) && new FileInfo(opened).Length > 0);
                var url = new Uri(File.ReadAllText(opened));
                // The current language is added as a path segment after the survey's own path.
                Assert.Equal("/survey/" + LanguageSupport.CurrentLanguage, url.AbsolutePath);
                var query = System.Web.HttpUtility.ParseQueryString(url.Query);
                Assert.Equal("app", query["src"]); // the survey's own parameters stay
                Assert.Equal("True", query["isDemo"]);
                Assert.Equal("0", query["regType"]); // no licence
                // ufid must be present and not empty.
                Assert.False(string.IsNullOrEmpty(query["ufid"]));
                Assert.Null(query["token"]); // blank: left out
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                LicensesManager.Instance = licences;
            }
        }

        /// <summary>
        /// Deletes the value if asked, otherwise sets it when set is given, and then returns the
        /// value now stored (null if there is none). Called with no arguments it only reads.
        /// </summary>
        static object RunValue(object set = null, bool delete = false)
        {
            using (var run = Registry.CurrentUser.CreateSubKey(TormeraNotifierUtils.windowsRunRegKey))
            {
                if (delete) run.DeleteValue("TormeraNotifier", false);
                else if (set != null) run.SetValue("TormeraNotifier", set);
                return run.GetValue("TormeraNotifier");
            }
        }

        [Fact]
        public void TheTrayNotifierStartsWithWindowsAfterAFreshInstallButAnUpdateKeepsItOffWhenTheUserTurnedItOff()
        {
            // Finds the shortest prefix of the Run key path that does not exist yet. If A exists
            // but A\B does not, created is "A\B", and finally deletes it so the test leaves no new
            // keys behind.
            string[] parts = TormeraNotifierUtils.windowsRunRegKey.Split('\\'); // the first missing key of the path is removed at the end
            string created = Enumerable.Range(1, parts.Length).Select(n => string.Join("\\", parts.Take(n)))
                .FirstOrDefault(k => Registry.CurrentUser.OpenSubKey(k) == null);
            // The user's own entry is kept and written back in finally.
            object saved = RunValue();
            try
            {
                RunValue(delete: true);
                TormeraNotifierUtils.checkAutoStartWithWindows(true); // (App.OnStartup) an update, autostart was off
                Assert.False(TormeraNotifierUtils.isAutoStartWithWindowsEnabled());
                // A fresh install turns autostart on, with the value pointing at this
                // installation's TormeraNotifier.exe.
                TormeraNotifierUtils.checkAutoStartWithWindows(false); // a fresh install
                Assert.True(TormeraNotifierUtils.isAutoStartWithWindowsEnabled());
                Assert.EndsWith("TormeraNotifier.exe", (string)RunValue());

                RunValue(@"C:\Old\TormeraNotifier.exe"); // the older version's
                // An entry that points at another installation's exe does not count as enabled.
                Assert.False(TormeraNotifierUtils.isAutoStartWithWindowsEnabled());
                // Unlike the case at 884, an update with a foreign entry present rewrites it to
                // this installation.
                TormeraNotifierUtils.checkAutoStartWithWindows(true);
                Assert.True(TormeraNotifierUtils.isAutoStartWithWindowsEnabled()); // now this installation's
                TormeraNotifierUtils.DisableAutoStartWithWindows();
                // Disabling removes the value altogether instead of leaving it empty.
                Assert.Null(RunValue());
            }
            finally
            {
                if (saved != null) RunValue(saved);
                else RunValue(delete: true);
                if (created != null) Registry.CurrentUser.DeleteSubKeyTree(created, false);
            }
        }
    }
}
