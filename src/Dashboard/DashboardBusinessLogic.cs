/*
 * Builds and maintains the dashboard item list in one of two modes: a start view (music header,
 * server broadcast/podcast/TV entries, artists, compilations, capture buttons) or a global search
 * list that mixes local music-organizer results with server results. navigateHome and search build
 * a DashboardAPI request and run it on a BackgroundWorker, or hand it straight to onNavigateDone
 * when offline. onNavigateDone either schedules updateData on the UI dispatcher or parks the
 * request in cachedApiRequest while an update runs. updateData rebuilds dataModel.Items and then
 * replays a parked request or a pending refresh. Server ReplaceItems and RefreshList events are
 * moved to the UI dispatcher and applied only when no update runs, no parked response waits and
 * the revision fits. revision, isUpdating, needsRefresh, currentApiRequest and cachedApiRequest
 * are shared state guarded by updateLock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using jData;
using jData.broadcast;
using jData.dashboard;
using jData.globalsearch;
using jData.media;
using Artist = jData.media.Artist;
using ManagedInterfaces;
using BelsaTra.RSControls;
using BelsaTra.Utils;
using IxroVex;
using IxroVex.TormeraServerAPI;
using SolneTor;
using GlobalPlayer;
using Utils;
using System.Windows;
using Podcast;
using IxroVex.TormeraEvents;
using IxroVex.TormeraSessions;
using Capture;
using System.Diagnostics;
using IxroVex.AutoRipContext;
using MOP;
using TVPrograms;
using Microsoft.Win32;

namespace Dashboard
{
	/// <summary>
	/// As an ItemDisplaySetterInterface, setItemDisplay and setItemPlay route living-item display
	/// data to the matching entries in dataModel.Items.
	/// </summary>
	public class DashboardBusinessLogic : ItemDisplaySetterInterface
	{
		private ITormeraInterfaces tormeraInterfaces;
		private ICaptureDataModel captureDataModel;
		private RTBusinessLogic rtBusinessLogic;
		private PodcastBusinessLogic podcastBusinessLogic;
		private TVProgramsBusinessLogic tvProgramsBusinessLogic;
		/// <summary>
		/// Fixed once in the constructor, then handed to every artist, track and compilation item
		/// created here, except any-artist tracks and the Top100 tile.
		/// </summary>
		private ETabButtonsSelection defaultSearchOrWishesTab;

		public DashboardBusinessLogic(ITormeraInterfaces tormeraInterfaces)
		{
			this.tormeraInterfaces = tormeraInterfaces;

			// A revision of -1 means no server list revision is known yet; updateData replaces it
			// only when a broadcast ListView response arrives.
			resetServerData();

			// Search takes precedence over wishes; with neither feature the tab is None.
			if (TormeraInfo.Instance.HasDashboardSearch)
				defaultSearchOrWishesTab = ETabButtonsSelection.SearchTab;
			else if (TormeraInfo.Instance.HasDashboardWishes)
				defaultSearchOrWishesTab = ETabButtonsSelection.WishTab;
			else
				defaultSearchOrWishesTab = ETabButtonsSelection.None;

			// Live list events from the server arrive through this listener; see
			// tormeraEventsHandler.
			TormeraEventsFacade.Instance.AddMessageListener(DashboardAPI.Functionality, DashboardAPI.Resource, tormeraEventsHandler);
			// Session changes reset the revision and, once the view exists, reload the list; see
			// onTormeraSessionChanged.
			TormeraSession.Instance.TormeraSessionChanged += onTormeraSessionChanged;
		}

		public void setCaptureInterface(ICaptureDataModel captureDataModel)
		{
			this.captureDataModel = captureDataModel;
		}

		public ICaptureDataModel getCaptureInterface()
		{
			return this.captureDataModel;
		}

		public void setRadioBusinessLogic(RTBusinessLogic rtBusinessLogic)
		{
			this.rtBusinessLogic = rtBusinessLogic;
		}

		public RTBusinessLogic getRadioBusinessLogic()
		{
			return this.rtBusinessLogic;
		}

		public void setPodcastBusinessLogic(PodcastBusinessLogic podcastBusinessLogic)
		{
			this.podcastBusinessLogic = podcastBusinessLogic;
		}

		public void setTVProgramsBusinessLogic(TVProgramsBusinessLogic tvProgramsBusinessLogic)
        {
			this.tvProgramsBusinessLogic = tvProgramsBusinessLogic;
        }

		public bool IsViewInitialized { get; set; }

		/// <summary>
		/// Runs on the UI dispatcher. An account change calls navigateHome, which also clears the
		/// search text. Other session changes call refresh(true), which repeats the request for the
		/// current mode.
		/// </summary>
		private void onTormeraSessionChanged(bool accountChanged)
        {
			UIDispatcher.Dispatcher.BeginInvoke(new Action(() =>
			{
				resetServerData();
				if(IsViewInitialized)
                {
					if (accountChanged)
						navigateHome();
					else
						refresh(true);
                }
			}));
        }

		/// <summary>
		/// Taken under updateLock because event handlers and updateData read revision inside the
		/// same lock.
		/// </summary>
		private void resetServerData()
		{
			lock(updateLock)
			{
				revision = -1;
			}
		}

		/// <summary>
		/// lock in C# is reentrant, so refresh can call isDashboardMode and updateData, which lock
		/// again, while already holding this lock.
		/// </summary>
		protected object updateLock = new object();
		/// <summary>
		/// Set from the last broadcast ListView response. onReplaceItemsEvent needs an exact match,
		/// and onRefreshListEvent needs an equal or higher event revision.
		/// </summary>
		protected int revision = -1;

		/// <summary>
		/// Swaps server items in place, keeping the list order. For each new RTListServerItem it
		/// finds the GUI item with the same StreamUID and puts the new item at that index. For
		/// example, a new item with uid1 replaces the uid1 item at index 4 and stays at index 4.
		/// New items with no match are only logged and never added.
		/// </summary>
		private void replaceGuiItems(List<RTListItem> newDataItems)
		{
			// Materialised once so the LINQ filter is not re-run while dataModel.Items is modified
			// inside the loop.
			IEnumerable<RTListServerItem> serverItems = newDataItems.OfType<RTListServerItem>().ToList();
			foreach (RTListServerItem newItem in serverItems)
			{
				RTListServerItem guiItem = dataModel.Items.FirstOrDefault(item => item is RTListServerItem && (item as RTListServerItem).StreamItem.StreamUID.Equals(
					newItem.StreamItem.StreamUID)) as RTListServerItem;
				if(guiItem != null)
				{
					Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.replaceGuiItems : replacing item " + guiItem + " with " + newItem);
					// The replacement takes over the old item's ViewPath before it goes into the
					// list.
					newItem.ViewPath = guiItem.ViewPath;
					int index = dataModel.Items.IndexOf(guiItem);
					dataModel.Items.RemoveAt(index);
					dataModel.Items.Insert(index, newItem);
					// The new object has no link to the current display or play data yet, so it is
					// re-linked the same way getDataItems links freshly parsed items.
					linkToRadioLivingItem(newItem);
				} else
				{
					Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.replaceGuiItems : item " + newItem + " not found in list");
				}
			}
		}

		/// <summary>
		/// Runs on the UI dispatcher. The event is dropped while a parked response waits or an
		/// update runs, because that rebuild would overwrite the patched items. It is also dropped
		/// unless the event revision equals the revision of the list currently shown.
		/// </summary>
		private void onReplaceItemsEvent(jData.events.List.ReplaceItems replaceItemsEvent)
        {
			lock (updateLock)
			{
				if (cachedApiRequest!= null)
				{
					Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.onReplaceItemsEvent : skipped ReplaceItems event because there is a cached server response");
					return;
				}
				if (isUpdating)
				{
					Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.onReplaceItemsEvent : skipped ReplaceItems event because gui is updating");
					return;
				}
				if (replaceItemsEvent.revision != revision)
				{
					Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.onReplaceItemsEvent : skipped ReplaceItems event because revision is different");
					return;
				}

				Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.onReplaceItemsEvent : start replacing items");
				// Without radio logic the event is accepted but changes nothing.
				if (rtBusinessLogic != null)
				{
					List<RTListItem> newDataItems = RTBusinessLogic.ReplaceItemsDataToRTListServerItemList(replaceItemsEvent);
					// The radio logic gets the new items first. The GUI list is patched next, and
					// the radio logic then gets the server items now in Items.
					rtBusinessLogic.ExternalReplaceItemsEventHandler(newDataItems, DashboardAPI.Resource);
					replaceGuiItems(newDataItems);
					updateRadioExternalServerItems();
				}
			}
		}

		/// <summary>
		/// Unlike ReplaceItems, any revision equal to or above the current one triggers a full
		/// reload. With revision 5, an event with revision 4 is skipped, and 5 or 6 calls
		/// refresh(true), which starts navigateHome or search.
		/// </summary>
		private void onRefreshListEvent(jData.events.List.RefreshList refreshListEvent)
        {
			lock (updateLock)
			{
				if(cachedApiRequest != null)
                {
					Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.onRefreshListEvent : skipped ReplaceItems event because there is a cached server response");
					return;
				}
				if(isUpdating)
                {
					Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.onRefreshListEvent : skipped ReplaceItems event because gui is updating");
					return;
				}
				if(refreshListEvent.revision < revision)
                {
					Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.onRefreshListEvent : skipped ReplaceItems event because revision is lower");
					return;
				}
				Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.onRefreshListEvent : start refreshing view");
				refresh(true);
			}
		}

		/// <summary>
		/// Both handled event types are moved onto the UI dispatcher before any list state is
		/// touched. Any other event type is only logged.
		/// </summary>
		private void tormeraEventsHandler(jData.events.TormeraAPIEventBase tormeraEvent)
		{
			Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.tormeraEventsHandler tormeraEvent " + tormeraEvent);

			if (tormeraEvent is jData.events.List.ReplaceItems)
			{
				jData.events.List.ReplaceItems replaceItemsEvent = tormeraEvent as jData.events.List.ReplaceItems;
				UIDispatcher.BeginInvoke(new Action(() => { onReplaceItemsEvent(replaceItemsEvent);  }));
			}
			else if(tormeraEvent is jData.events.List.RefreshList)
            {
				jData.events.List.RefreshList refreshListEvent = tormeraEvent as jData.events.List.RefreshList;
				UIDispatcher.BeginInvoke(new Action(() => { onRefreshListEvent(refreshListEvent); }));
            }
			else
			{
				Logger.Instance().WriteLog(LogLevels.Warning, "DashboardBusinessLogic.tormeraEventsHandler unhandled tormeraEvent " + tormeraEvent);

			}
		}

		/// <summary>
		/// Every call creates its own worker; earlier workers keep running, and each completion
		/// goes through onNavigateDone, so the last one to finish is the last to be shown or
		/// parked. The request's Request method is the DoWork body.
		/// </summary>
		private void startNewWorkerAsync(DoWorkEventHandler eventHandler)
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.WorkerSupportsCancellation = true;
			worker.DoWork += eventHandler;
			worker.RunWorkerCompleted += onNavigateDone;
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// Its Items collection is replaced whole by the two view builders and edited in place only
		/// by replaceGuiItems.
		/// </summary>
		private DashboardDataModel dataModel = new DashboardDataModel();
		public DashboardDataModel DataModel
		{
			get { return dataModel; }
		}

		/// <summary>
		/// Last dashboard server data. A dashboard rebuild with no server view, such as offline or
		/// with no response, reuses these lists instead of showing empty sections.
		/// </summary>
		private List<ListItemBase> cachedDashboardDataItems = new List<ListItemBase>();
		private List<Artist> cachedDashboardServerArtists = new List<Artist>();
		private List<Compilation> cachedDashboardServerCompilations = new List<Compilation>();
		/// <summary>
		/// Set when refresh(false) arrives during an update; updateData reschedules refresh(false)
		/// when it finishes.
		/// </summary>
		protected bool needsRefresh = false;
		protected bool isUpdating = false;
		/// <summary>
		/// currentApiRequest is the request whose data is shown. cachedApiRequest is a finished
		/// request that arrived during an update and is applied next.
		/// </summary>
		protected DashboardAPI currentApiRequest = null;
		protected DashboardAPI cachedApiRequest = null;

		/// <summary>
		/// Uses the mode of the request last shown. Before any update has run it falls back to
		/// dashboard mode whenever the search text is empty or whitespace.
		/// </summary>
		protected bool isDashboardMode()
		{
			lock (updateLock)
			{
				if (currentApiRequest != null)
					return currentApiRequest.IsDashboardMode;
				return (String.IsNullOrWhiteSpace(dataModel.SearchText));
			}
		}

		/// <summary>
		/// Starts from the data model's parameters and adds radio, podcast and TV filter parameters
		/// only for the business logics that have been attached.
		/// </summary>
		private DashboardAPIParams getDashboardAPIParams(bool dashboard)
		{
			DashboardAPIParams dashboardAPIParams = dataModel.getAPIParams(dashboard);
			if (rtBusinessLogic != null)
				dashboardAPIParams.radioApiParams = rtBusinessLogic.QBuilder.GetFilterParams(false, false, false, "radio", null);
			if(podcastBusinessLogic != null)
			{
				dashboardAPIParams.podcastApiParams = podcastBusinessLogic.DataModel.getCurrentParameters(false);
			}
			if(tvProgramsBusinessLogic != null)
            {
				dashboardAPIParams.tvApiParams = tvProgramsBusinessLogic.getCurrentParametersData(false);
            }
			return dashboardAPIParams;

		}

		/// <summary>
		/// The search text is cleared before the parameters are built, so the request and later
		/// mode checks see dashboard mode. Offline, the request goes to onNavigateDone without
		/// being run; if it carries no response, updateData falls back to the cached dashboard
		/// lists.
		/// </summary>
		public void navigateHome()
        {
			dataModel.SearchText = "";

			DashboardAPI apiRequest = DashboardAPI.getDashboard(getDashboardAPIParams(true));
			if (isOffline())
			{
				onNavigateDone(apiRequest);
				return;
			}

			startNewWorkerAsync(apiRequest.Request);
		}

		/// <summary>
		/// Empty or whitespace text falls back to the dashboard. Text of one or two characters does
		/// nothing and leaves the list as it is: "ab" sends nothing, "abc" sends a search. Count()
		/// here is the LINQ character count.
		/// </summary>
		public void search()
		{
			if(String.IsNullOrWhiteSpace(dataModel.SearchText))
            {
				navigateHome();
				return;
			}

			if (dataModel.SearchText.Count() >= 3)
			{
				DashboardAPI apiRequest = DashboardAPI.search(getDashboardAPIParams(false));
				if (isOffline())
				{
					onNavigateDone(apiRequest);
					return;
				}
				startNewWorkerAsync(apiRequest.Request);
			}
		}

		/// <summary>
		/// With useServer false it redraws from currentApiRequest without a network call. With true
		/// it reruns navigateHome or search for the current mode.
		/// </summary>
		public void refresh(bool useServer)
		{
			lock (updateLock)
			{
				if(!useServer)
				{
					if(cachedApiRequest != null)
                    {
						// A parked request of the same mode will be applied anyway, so nothing is
						// done. A parked request of the other mode is discarded, and the redraw
						// uses the current request.
						if (isDashboardMode() == cachedApiRequest.IsDashboardMode)
							return;
						cachedApiRequest = null;
					}

					if (isUpdating)
					{
						needsRefresh = true;
						return;
					}

					// Called directly rather than through the dispatcher, so the rebuild runs
					// synchronously on the calling thread while this lock is held.
					updateData(currentApiRequest);
					return;
				}

				if(isDashboardMode())
                {
					navigateHome();
					return;
				}

				search();
			}
		}

		/// <summary>
		/// Worker completion handler. Cancelled runs and results that are not a DashboardAPI,
		/// including null, are dropped.
		/// </summary>
		private void onNavigateDone(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled)
				return;

			if (e.Result is DashboardAPI == false)
				return;
			DashboardAPI apiRequest = e.Result as DashboardAPI;
			onNavigateDone(apiRequest);
		}

		/// <summary>
		/// A finished request supersedes any pending refresh. During an update the newest request
		/// overwrites any older parked one, so only the latest is applied; otherwise updateData is
		/// queued on the UI dispatcher.
		/// </summary>
		private void onNavigateDone(DashboardAPI apiRequest)
		{
			lock (updateLock)
			{
				Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.onNavigateDone apiRequest " + apiRequest);
				needsRefresh = false;

				if (isUpdating)
				{
					Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.onNavigateDone caching apiRequest " + apiRequest);
					cachedApiRequest = apiRequest;
					return;
				}

				Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.onNavigateDone updating apiRequest " + apiRequest);
				cachedApiRequest = null;

				UIDispatcher.BeginInvoke(new Action(() => { updateData(apiRequest); }));
			}
		}

		/// <summary>
		/// isUpdating is set under the lock, but the rebuild itself runs outside it, so event
		/// handlers entering meanwhile see isUpdating and back off.
		/// </summary>
		private void updateData(DashboardAPI apiRequest)
		{
			Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.updateData apiRequest " + apiRequest);
			lock (updateLock)
			{
				isUpdating = true;
				cachedApiRequest = null;
				needsRefresh = false;
			}

			// A null request comes from refresh(false) before any navigation finished. Autoscroll
			// is switched off during that rebuild and the previous setting is restored afterwards.
			bool resetAutoscroll = apiRequest == null;
			ListBoxBehaviors.Autoscroll prevAutoscroll = dataModel.ListBoxAutoscrollType;
			if (resetAutoscroll)
				dataModel.ListBoxAutoscrollType = ListBoxBehaviors.Autoscroll.None;

			DataModel.enableComputeItemsSize(true, "DashboardBusinessLogic.onNavigateDone");

			int newRevision = -1;
			// Without a response the mode comes from the request if there is one, else from
			// isDashboardMode. The builders then run with a null view, which means cached data on
			// the dashboard and local-only results in search.
			if (apiRequest == null || apiRequest.Response == null)
			{
				if (apiRequest != null ? apiRequest.IsDashboardMode : isDashboardMode())
					updateDashboardView(null);
				else
					updateGlobalSearchListView(null);
			}
			else
			{
				// The three type checks are independent, so a response type matching more than one
				// of them runs each matching block.
				if (apiRequest.Response is jData.broadcast.ListView)
				{
					jData.broadcast.ListView broadcastListview = apiRequest.Response as jData.broadcast.ListView;
					dataModel.updateCommonViewData(broadcastListview);
					newRevision = broadcastListview.revision;
				}

				if (apiRequest.Response is jData.globalsearch.ListView)
					updateGlobalSearchListView(apiRequest.Response as jData.globalsearch.ListView);

				if (apiRequest.Response is jData.dashboard.StartView)
					updateDashboardView(apiRequest.Response as jData.dashboard.StartView);
			}

			if (resetAutoscroll)
				dataModel.ListBoxAutoscrollType = prevAutoscroll;

			Logger.Instance().WriteLog(LogLevels.Debug, "DashboardBusinessLogic.updateData end " + apiRequest);

			// Finish step: clear isUpdating and record the shown request. Revision changes only if
			// a broadcast ListView supplied one. A parked request wins over a pending refresh, and
			// at most one follow-up is queued.
			lock (updateLock)
			{
				isUpdating = false;
				currentApiRequest = apiRequest;
				if (newRevision != -1)
					revision = newRevision;
				DataModel.setDashboardMode(isDashboardMode());
				if (cachedApiRequest != null)
					UIDispatcher.BeginInvoke(new Action(() => { updateData(cachedApiRequest); }));
				else
				if (needsRefresh)
					UIDispatcher.BeginInvoke(new Action(() => { refresh(false); }));
			}
		}

		/// <summary>
		/// maxCount -1 means no limit. Trimming assigns a new list from GetRange to the caller's
		/// variable and leaves the original list untouched. For example, 10 items with maxCount 6
		/// become the first 6.
		/// </summary>
		private void trimExcess<T>(ref List<T> fromList, int maxCount = -1) where T : ListItemBase
		{
			if (maxCount >= 0 && fromList.Count > maxCount)
				fromList = fromList.GetRange(0, maxCount);
		}

		private void addSeparator(List<ListItemBase> toList)
		{
			toList.Add(new GlobalSeparatorItem());
		}

		private void addItemAndSeparator<T>(T item, List<ListItemBase> toList) where T : ListItemBase
		{
			toList.Add(item);
			addSeparator(toList);
		}

		/// <summary>
		/// A null list adds nothing. An empty list adds no separator, so missing sections leave no
		/// stray separators.
		/// </summary>
		private void addItemsAndSeparator<T>(List<T> fromList, List<ListItemBase> toList, int maxCount = -1) where T : ListItemBase
		{
			if (fromList == null)
				return;
			trimExcess(ref fromList, maxCount);
			toList.AddRange(fromList);
			if (fromList.Count > 0)
				addSeparator(toList);
		}

		/// <summary>
		/// An extra text item is added only when the search text exactly equals
		/// MoTabViewModel.ActionSearch.
		/// </summary>
		private void addLastItem(List<ListItemBase> toList)
		{
			if (dataModel.SearchText == MoTabViewModel.ActionSearch)
				toList.Add(new GlobalTextItem(MoTabViewModel.ActionName));
		}

		/// <summary>
		/// Hands the radio logic the server items currently in the list, after each rebuild or
		/// patch.
		/// </summary>
		private void updateRadioExternalServerItems()
		{
			if (rtBusinessLogic != null)
			{
				List<RTListServerItem> serverItems = dataModel.Items.OfType<RTListServerItem>().ToList();
				rtBusinessLogic.setExternalServerItems(serverItems);
			}
		}


		/// <summary>
		/// A null view rebuilds from the cached server lists. Sections are: music header, data
		/// items capped at BroadcastItemsTilesCount, artists, compilations capped at
		/// CompilationsTilesCount, then the capture/convert section if capture exists and the
		/// feature is on.
		/// </summary>
		private void updateDashboardView(StartView dashboardView)
		{
			List<ListItemBase> items = new List<ListItemBase>();

			// Musik
			GlobalSectionHeaderItem musikItem = new GlobalSectionHeaderItem(GlobalSectionHeaderItem.EType.Music);
			addItemAndSeparator(musikItem, items);

			// Broadcasts
			List<ListItemBase> dataItems = getDataItems(dashboardView, true);
			addItemsAndSeparator(dataItems, items, DataModel.TilesInfo.BroadcastItemsTilesCount);

			// Artists
			List<Artist> serverArtists = dashboardView != null ? dashboardView.artists : null;
			getDashboardArtistItems(serverArtists, items);

			List<Compilation> serverCompilations = dashboardView != null ? dashboardView.compilations : null;
			List<GlobalCompilationItem> compilationItems = getCompilationItems(serverCompilations, true);
			addItemsAndSeparator(compilationItems, items, DataModel.TilesInfo.CompilationsTilesCount);

			if(captureDataModel != null && TormeraInfo.Instance.HasDashboardCaptureOrConvert)
            {
				GlobalSectionHeaderItem importItem = new GlobalSectionHeaderItem(GlobalSectionHeaderItem.EType.StreamConvert);
				addItemAndSeparator(importItem, items);
				getDashboardCaptureConvertItems(items);
			}


			// Every entry, headers and separators included, is flagged as a global item before the
			// collection is replaced.
			items.ForEach(listItem => listItem.IsGlobalItem = true);
			dataModel.Items = new ObservableCollection<ListItemBase>(items);
			updateRadioExternalServerItems();
		}

		/// <summary>
		/// Section order: capture matches, server data, artists, own tracks, categories, category
		/// files, then artist tracks, any-artist tracks and compilations only when a server view
		/// exists. No section is capped here, and a final action text item may follow.
		/// </summary>
		private void updateGlobalSearchListView(jData.globalsearch.ListView listView)
		{
			List<ListItemBase> items = new List<ListItemBase>();

			List<ListItemBase> globalCaptureItems = getGlobalSearchCaptureItems();
			addItemsAndSeparator(globalCaptureItems, items);

			List<ListItemBase> dataItems = getDataItems(listView, false);
			addItemsAndSeparator(dataItems, items);

			List<Artist> serverArtists = listView != null ? listView.artists : null;
			List<GlobalArtistItem> artistItems = getGlobalSearchArtistItems(serverArtists);
			addItemsAndSeparator(artistItems, items);

			List<GlobalTrackItem> ownTrackItems = getOwnTrackItems();
			addItemsAndSeparator(ownTrackItems, items);

			List<GlobalMaeCategory> maeCategoryItems = getMaeCategoryItems();
			addItemsAndSeparator(maeCategoryItems, items);

			List<GlobalTrackItem> maeFileItems = getMaeFileItems();
			addItemsAndSeparator(maeFileItems, items);

			if (listView != null)
			{
				List<GlobalTrackItem> artistTracks = getArtistTrackItems(listView);
				addItemsAndSeparator(artistTracks, items);

				List<GlobalTrackItem> anyArtistTracks = getAnyArtistTrackItems(listView);
				addItemsAndSeparator(anyArtistTracks, items);

				List<GlobalCompilationItem> compilationItems = getCompilationItems(listView.compilations, false);
				addItemsAndSeparator(compilationItems, items);
			}

			addLastItem(items);

			items.ForEach(item => item.IsGlobalItem = true);

			dataModel.Items = new ObservableCollection<ListItemBase>(items);
			updateRadioExternalServerItems();
		}

		/// <summary>
		/// The capture/convert section currently consists only of the capture buttons.
		/// </summary>
		private void getDashboardCaptureConvertItems(List<ListItemBase> toList)
		{
			getCaptureButtonItems(toList);
		}

		/// <summary>
		/// Adds three switch-tab items in fixed order: Rine, MusicOrganizer, Convert.
		/// </summary>
		private void getSwitchTabButtonItems(List<object> toList)
		{
			GlobalSwitchTabItem other = new GlobalSwitchTabItem(ETabButtonsSelection.RineTab);
			toList.Add(other);
			other = new GlobalSwitchTabItem(ETabButtonsSelection.MusicOrganizerTab);
			toList.Add(other);
			other = new GlobalSwitchTabItem(ETabButtonsSelection.ConvertTab);
			toList.Add(other);
		}

		/// <summary>
		/// If an audio or video last session exists, those items plus an Other item and a separator
		/// are shown. Otherwise site buttons are listed, given capture is available.
		/// </summary>
		private void getCaptureButtonItems(List<ListItemBase> toList)
		{
			GlobalItem lastAudioSession = null;
			if(captureDataModel != null && TormeraInfo.Instance.HasDashboardCaptureAudio)
            {
				lastAudioSession = getLastCaptureSessionItem(captureDataModel.AudioDataModel.LastCaptureSession, true);
				if(lastAudioSession != null)
					toList.Add(lastAudioSession);
			}

			GlobalItem lastVideoSession = null;
			if (captureDataModel != null && TormeraInfo.Instance.HasDashboardCaptureVideo)
			{
				lastVideoSession = getLastCaptureSessionItem(captureDataModel.VideoDataModel.LastCaptureSession, false);
				if (lastVideoSession != null)
					toList.Add(lastVideoSession);
			}

			if (lastAudioSession != null || lastVideoSession != null)
			{
				GlobalCaptureOtherItem lastSessionOther = new GlobalCaptureOtherItem();
				toList.Add(lastSessionOther);
				addSeparator(toList);
			}
			else
			if (captureDataModel != null && TormeraInfo.Instance.HasDashboardCapture)
            {
				if(TormeraInfo.Instance.HasDashboardCaptureAudio)
                {
					List<SiteSessionInfo> sites = captureDataModel.AudioDataModel.getAllSites();
					List<ListItemBase> captureItems = getCaptureItems(sites, true, GlobalCaptureItem.ItemType.NoMethod);
					// Audio buttons are capped at CaptureButtonTilesCount and get no Other item.
					addItemsAndSeparator(captureItems, toList, DataModel.TilesInfo.CaptureButtonTilesCount);
				}

				if (TormeraInfo.Instance.HasDashboardCaptureVideo)
                {
					List<SiteSessionInfo> sites = captureDataModel.VideoDataModel.getAllSites();
					List<ListItemBase> captureItems = getCaptureItems(sites, false, GlobalCaptureItem.ItemType.NoMethod);
					// One slot is left for the Other item. With CaptureButtonTilesCount 5 and 7
					// video items, 4 are kept and Other makes 5.
					trimExcess(ref captureItems, DataModel.TilesInfo.CaptureButtonTilesCount - 1);
					captureItems.Add(new GlobalCaptureOtherItem());
					addItemsAndSeparator(captureItems, toList);
				}
			}
		}

		/// <summary>
		/// A site session becomes a capture item of type LastMethod. Any other session becomes a
		/// method item, and null yields null.
		/// </summary>
		protected GlobalItem getLastCaptureSessionItem(CaptureSessionInfo lastSession, bool isMusic)
		{
			if (lastSession != null)
			{
				if (lastSession is SiteSessionInfo)
					return new GlobalCaptureItem(lastSession as SiteSessionInfo, isMusic, GlobalCaptureItem.ItemType.LastMethod);
				return new GlobalCaptureMethodItem(lastSession, isMusic);
			}
			return null;
		}

		/// <summary>
		/// Sites are grouped: a site that an existing item accepts through checkAddSite is merged
		/// into it, and only otherwise does it get its own item.
		/// </summary>
		public List<ListItemBase> getCaptureItems(List<SiteSessionInfo> sites, bool isMusic, GlobalCaptureItem.ItemType type)
		{
			List<ListItemBase> captureItems = new List<ListItemBase>();
			foreach (SiteSessionInfo site in sites)
			{
				if (!addCaptureSite(site, captureItems))
				{
					GlobalCaptureItem item = new GlobalCaptureItem(site, isMusic, type);
					captureItems.Add(item);
				}
			}
			return captureItems;
		}

		/// <summary>
		/// Stops at the first item that accepts the site, so a site joins at most one item.
		/// </summary>
		private bool addCaptureSite(SiteSessionInfo site, List<ListItemBase> captureItems)
		{
			foreach (GlobalCaptureItem item in captureItems)
				if (item.checkAddSite(site))
					return true;
			return false;
		}

		/// <summary>
		/// Returns null when capture is unavailable, and addItemsAndSeparator then skips the
		/// section. At most one audio item, followed by a Spotify playlist import action when it is
		/// a Spotify item, and one video item.
		/// </summary>
		private List<ListItemBase> getGlobalSearchCaptureItems()
		{
			if (captureDataModel == null || !TormeraInfo.Instance.HasDashboardCapture)
				return null;
			List<ListItemBase> captureItems = new List<ListItemBase>();
			if (TormeraInfo.Instance.HasDashboardCaptureAudio)
			{
				List<SiteSessionInfo> musicSites = captureDataModel.AudioDataModel.getAllSites();
				GlobalCaptureItem musicItem = getCaptureItem(musicSites, true);
				if (musicItem != null)
				{
					captureItems.Add(musicItem);
					if(musicItem.IsSpotify)
					{
						captureItems.Add(GlobalTabActionItem.createImportSpotifyPlaylistItem());
					}
				}
			}
			if (TormeraInfo.Instance.HasDashboardCaptureVideo)
			{
				List<SiteSessionInfo> videoSites =  captureDataModel.VideoDataModel.getAllSites();
				GlobalCaptureItem videoItem = getCaptureItem(videoSites, false);
				if (videoItem != null)
					captureItems.Add(videoItem);
			}
			return captureItems;
		}

		/// <summary>
		/// All sites whose GroupName contains the search text are merged into one AllMethods item.
		/// Null when none match; an empty search text matches every site.
		/// </summary>
		private GlobalCaptureItem getCaptureItem(List<SiteSessionInfo> sites, bool isMusic)
		{
			GlobalCaptureItem captureItem = null;
			foreach (SiteSessionInfo site in sites)
			{
				if(stringMatchesFilter(site.GroupName, dataModel.SearchText))
                {
					if (captureItem == null)
						captureItem = new GlobalCaptureItem(site, isMusic, GlobalCaptureItem.ItemType.AllMethods);
					else
						captureItem.checkAddSite(site);
				}
			}
			return captureItem;
		}

		/// <summary>
		/// Converts server entries into radio, podcast or TV items; entries no parser accepts are
		/// dropped. In dashboard mode the result also replaces cachedDashboardDataItems, and a null
		/// view returns that cache, or null in search mode.
		/// </summary>
		private List<ListItemBase> getDataItems(BrowseListView listView, bool isDashboard)
		{
			if (listView == null)
			{
				if (isDashboard)
					return cachedDashboardDataItems;
				return null;
			}
			if (isDashboard) cachedDashboardDataItems.Clear();

			List<ListItemBase> dataItems = new List<ListItemBase>();
			bool isPreviousLabel = false;

			foreach (ListItem listItem in listView.data)
			{
				// isPreviousLabel is updated even when no item was created, so a Label entry
				// followed by a radio entry yields a separator and then the radio item.
				bool isLabel = listItem is jData.broadcast.Label;

				ListItemBase item = null;
				if (AutoRipServerListParser.isRadioListItem(listItem))
				{
					item = AutoRipServerListParser.JSONItemToRTListItem(listItem, false, false, listView.resource, listView.basePath);
					if (item != null)
					{
						item.IsGlobalItem = true;
						linkToRadioLivingItem(item);
					}
				}
				else if(PodcastBusinessLogic.isPodcastListItem(listItem))
                {
					item = PodcastBusinessLogic.createItem(listItem, listView.basePath, listView.resource);
				}
				else if(TVProgramsBusinessLogic.isTVListItem(listItem))
                {
					item = TVProgramsBusinessLogic.createTVItem(listItem, listView.basePath, listView.resource);
                }

				if(item != null)
                {
					if (isPreviousLabel && !isLabel)
						dataItems.Add(new GlobalSeparatorItem());
					dataItems.Add(item);
                }

				isPreviousLabel = isLabel;
			}
			if (isDashboard) cachedDashboardDataItems = new List<ListItemBase>(dataItems);
			return dataItems;
		}

		/// <summary>
		/// A server artist matching an existing item (case-insensitive) only attaches its
		/// ServerInfo and uses no slot. Otherwise it is added while slots remain. With 2 slots and
		/// unmatched server artists X, Y, Z, only X and Y are added. Zero or negative slots add
		/// nothing.
		/// </summary>
		void fillServerArtists(List<GlobalArtistItem> artistItems, List<Artist> artists, int nrServerArtistsNeeded)
		{
			if (artists != null)
			{
				foreach (Artist artist in artists)
				{
					GlobalArtistItem item = artistItems.FirstOrDefault(a => isSameArtist(a.Artist, artist.artist));
					if (item != null)
						item.ServerInfo = artist;
					else
						if (nrServerArtistsNeeded > 0)
					{
						GlobalArtistItem artistItem = new GlobalArtistItem(artist, defaultSearchOrWishesTab);
						artistItems.Add(artistItem);
						--nrServerArtistsNeeded;
					}
				}
			}
		}

		/// <summary>
		/// Recently used artists fill the slots first, and server artists take the rest. With
		/// getArtistsCount 8 and Top100 on, 7 slots remain; 3 recent artists leave 4 for the
		/// server. A null list reuses the cached server artists.
		/// </summary>
		private void getDashboardArtistItems(List<Artist> serverArtists, List<ListItemBase> toList)
		{
			if (serverArtists != null)
				cachedDashboardServerArtists = new List<Artist>(serverArtists);
			else
				serverArtists = cachedDashboardServerArtists;
			int nrOfArtistsFromUs = DataModel.TilesInfo.getArtistsCount(true);
			if (TormeraInfo.Instance.HasDashboardTopArtists)
				--nrOfArtistsFromUs; // we need one place for Top100

			List<GlobalArtistItem> artistItems = new List<GlobalArtistItem>();

			foreach (string artistName in TormeraConcept.lastUsedArtists)
			{
				if (artistItems.Count >= nrOfArtistsFromUs)
					break;
				GlobalArtistItem artistItem = new GlobalArtistItem(artistName, defaultSearchOrWishesTab);
				artistItems.Add(artistItem);
			}

			int nrServerArtistsNeeded = nrOfArtistsFromUs - artistItems.Count();
			fillServerArtists(artistItems, serverArtists, nrServerArtistsNeeded);

			toList.AddRange(artistItems);

			if (TormeraInfo.Instance.HasDashboardTopArtists)
			{
				GlobalTopArtistsItem top100=new GlobalTopArtistsItem(ETabButtonsSelection.SearchTab, true);
				toList.Add(top100);
			}

			addSeparator(toList);
		}

		/// <summary>
		/// Local artists matching the search are all added, sorted by track count, with no cap.
		/// Server artists only fill what remains of getArtistsCount(false), but matching local
		/// entries still receive ServerInfo.
		/// </summary>
		private List<GlobalArtistItem> getGlobalSearchArtistItems(List<Artist> artists)
		{
			List<GlobalArtistItem> artistItems = new List<GlobalArtistItem>();

			List<MoArtistInfo> artistsFromSearch = MoTabHolder.MusicOrganizerManaged.getMusicArtistsInfo(dataModel.SearchText);
			artistsFromSearch.Sort(compareArtistsByTrackCount);
			foreach (MoArtistInfo artistInfo in artistsFromSearch)
			{
				GlobalArtistItem artistItem = new GlobalArtistItem(artistInfo, defaultSearchOrWishesTab);
				artistItems.Add(artistItem);
			}

			int nrServerArtistsNeeded = DataModel.TilesInfo.getArtistsCount(false) - artistsFromSearch.Count();
			fillServerArtists(artistItems, artists, nrServerArtistsNeeded);
			return artistItems;
		}

		/// <summary>
		/// Ordinal, case-insensitive substring test; an empty filter matches any string.
		/// </summary>
		public static bool stringMatchesFilter(string str, string filter)
		{
			return (str.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0);
		}

		/// <summary>
		/// Case-insensitive comparison; two null names count as the same artist.
		/// </summary>
		public static bool isSameArtist(string artist1, string artist2)
		{
			return String.Compare(artist1, artist2, true) == 0;
		}

		/// <summary>
		/// Arguments are swapped to sort by descending track count: counts 12 and 5 give
		/// 5.CompareTo(12) &lt; 0, so the 12-track artist comes first.
		/// </summary>
		public static int compareArtistsByTrackCount(MoArtistInfo ai1, MoArtistInfo ai2)
		{
			return ai2.TrackCount.CompareTo(ai1.TrackCount);
		}

		private List<GlobalTrackItem> getArtistTrackItems(jData.globalsearch.ListView listView)
		{
			List<GlobalTrackItem> trackItems = new List<GlobalTrackItem>();
			foreach (Track serverTrack in listView.tracks)
			{
				GlobalTrackItem trackItem = new GlobalTrackItem(serverTrack, false, defaultSearchOrWishesTab);
				trackItems.Add(trackItem);
			}
			return trackItems;
		}

		/// <summary>
		/// Only with the dashboard search feature. These items always target the search tab, not
		/// defaultSearchOrWishesTab.
		/// </summary>
		private List<GlobalTrackItem> getAnyArtistTrackItems(jData.globalsearch.ListView listView)
		{
			if (!TormeraInfo.Instance.HasDashboardSearch)
				return null;
			List<GlobalTrackItem> trackItems = new List<GlobalTrackItem>();
			foreach (Track serverTrack in listView.tracksForAnyArtist)
			{
				GlobalTrackItem trackItem = new GlobalTrackItem(serverTrack, true, ETabButtonsSelection.SearchTab);
				trackItems.Add(trackItem);
			}
			return trackItems;
		}

		/// <summary>
		/// Local tracks from getTracks with true, each linked by file path to the current display
		/// and play items.
		/// </summary>
		private List<GlobalTrackItem> getOwnTrackItems()
		{
			GlobalTrackItemDisplayData displayItem = GlobalItemDisplayDataModel.Instance.CurrentDisplayItem as GlobalTrackItemDisplayData;
			GlobalTrackItemDisplayData playItem = GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem as GlobalTrackItemDisplayData;
			List<GlobalTrackItem> trackItems = new List<GlobalTrackItem>();
			foreach (MoFileInfo fileInfo in MoTabHolder.MusicOrganizerManaged.getTracks(dataModel.SearchText, true))
			{
				GlobalTrackItem trackItem = new GlobalTrackItem(fileInfo);
				linkToGlobalTrackItemDisplayData(displayItem, playItem, trackItem);
				trackItems.Add(trackItem);
			}
			return trackItems;
		}

		private List<GlobalMaeCategory> getMaeCategoryItems()
		{
			List<GlobalMaeCategory> maeCategoryItems = new List<GlobalMaeCategory>();
			foreach (MaeCategoryInfo maeInfo in MoTabHolder.MusicOrganizerManaged.getMaeCategoriesInfo(dataModel.SearchText))
			{
				GlobalMaeCategory maeCategoryItem = new GlobalMaeCategory(maeInfo);
				maeCategoryItems.Add(maeCategoryItem);
			}
			return maeCategoryItems;
		}

		/// <summary>
		/// Same as getOwnTrackItems but with getTracks called with false.
		/// </summary>
		private List<GlobalTrackItem> getMaeFileItems()
		{
			GlobalTrackItemDisplayData playItem = GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem as GlobalTrackItemDisplayData;
			GlobalTrackItemDisplayData displayItem = GlobalItemDisplayDataModel.Instance.CurrentDisplayItem as GlobalTrackItemDisplayData;
			List<GlobalTrackItem> trackItems = new List<GlobalTrackItem>();
			foreach (MoFileInfo fileInfo in MoTabHolder.MusicOrganizerManaged.getTracks(dataModel.SearchText, false))
			{
				GlobalTrackItem trackItem = new GlobalTrackItem(fileInfo);
				linkToGlobalTrackItemDisplayData(displayItem, playItem, trackItem);
				trackItems.Add(trackItem);
			}
			return trackItems;
		}

		/// <summary>
		/// In dashboard mode the list is cached, or a null list is replaced by the cache. In search
		/// mode the given list is used as is.
		/// </summary>
		private List<GlobalCompilationItem> getCompilationItems(List<Compilation> serverCompilations, bool isDashboard)
		{
			if(isDashboard)
            {
				if (serverCompilations != null)
					cachedDashboardServerCompilations = new List<Compilation>(serverCompilations);
				else
					serverCompilations = cachedDashboardServerCompilations;
			}

			List<GlobalCompilationItem> compilationItems = new List<GlobalCompilationItem>();
			foreach (Compilation serverCompilation in serverCompilations)
			{
				GlobalCompilationItem compilationItem = new GlobalCompilationItem(serverCompilation, defaultSearchOrWishesTab);

				compilationItems.Add(compilationItem);
			}
			return compilationItems;
		}

		protected bool isOffline()
		{
			return InternetStatus.Instance.NoInternetAvailable;
		}

		/// <summary>
		/// Reruns the search, which goes back to the dashboard when the search text is empty.
		/// </summary>
		public void onInternetReconnected()
		{
			search();
		}

		/// <summary>
		/// Auto play of the next item is switched off on the given playlist.
		/// </summary>
		public void setPlaylist(PlayList playlist)
		{
			this.playlist = playlist;
			playlist.HasAutoPlayNextFeature = false;
		}

		/// <summary>
		/// Only podcast GUI items are kept in the selection; other selected objects are ignored.
		/// </summary>
		public void setSelectedItems(System.Collections.IList selectedItems)
		{
			dataModel.SelectedItems.Clear();
			dataModel.SelectedItems.AddRange(selectedItems.OfType<PodcastGUIItemBase>());

			updateSelectionButtonsState();
		}

		private PlayList playlist = null;

		public void updateSelectionButtonsState()
		{
		}

		/// <summary>
		/// Matches by living-item broadcast UID. The display data is attached to the list item, and
		/// the list item is attached to the playing data.
		/// </summary>
		private void linkToRadioLivingItem(ListItemBase item)
		{
			if (item is RTListServerItem)
			{
				RTListServerItem serverItem = item as RTListServerItem;
				Radio_LivingItemDisplayData displayItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentDisplayItem<Radio_LivingItemDisplayData>();
				Radio_LivingItemDisplayData playItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentPlayItem<Radio_LivingItemDisplayData>();
				if (displayItem != null && displayItem.LivingItemBroadcastUID.Equals(serverItem.getLivingItemBroadcastUID()))
					serverItem.setLivingItemDisplayData(displayItem);
				if (playItem != null && playItem.LivingItemBroadcastUID.Equals(serverItem.getLivingItemBroadcastUID()))
					playItem.setAttachedTabPlayingItem(serverItem);
			}
		}

		/// <summary>
		/// Matches by exact, case-sensitive path equality against the displayed and the playing
		/// track.
		/// </summary>
		private static void linkToGlobalTrackItemDisplayData(GlobalTrackItemDisplayData displayItem, GlobalTrackItemDisplayData playItem, GlobalTrackItem item)
		{
			if (item != null)
			{
				if (displayItem != null && item.OwnTrack.Path.Equals(displayItem.Path))
					item.setLivingItemDisplayData(displayItem);
				if (playItem != null && item.OwnTrack.Path.Equals(playItem.Path))
					item.setPlayItemDisplayData(playItem);
			}
		}

		/// <summary>
		/// Dispatches on runtime type to the radio, podcast or TV helper; any other object is
		/// ignored.
		/// </summary>
		public void setItemDisplay(object o)
        {
			if(o is Radio_LivingItemDisplayData)
            {
				RTListDataContext.SetDisplayItem(o as Radio_LivingItemDisplayData, dataModel.Items);
				return;
            }
			if(o is Podcast_LivingItemDisplayData)
            {
				PodcastBusinessLogic.setItemDisplay(o as Podcast_LivingItemDisplayData, dataModel.Items);
				return;
            }
			if(o is TVProgram_LivingItemDisplayData)
            {
				TVProgramsBusinessLogic.setItemDisplay(o as TVProgram_LivingItemDisplayData, dataModel.Items);
				return;
            }
        }
		/// <summary>
		/// Only podcast and TV play data are handled; radio and any other object are ignored.
		/// </summary>
		public void setItemPlay(object o)
        {
			if (o is Podcast_LivingItemDisplayData)
			{
				PodcastBusinessLogic.setItemPlay(o as Podcast_LivingItemDisplayData, dataModel.Items);
				return;
			}
			if (o is TVProgram_LivingItemDisplayData)
			{
				TVProgramsBusinessLogic.setItemPlay(o as TVProgram_LivingItemDisplayData, dataModel.Items);
				return;
			}
		}
	}
}
