/*
 * Drives the radio tab's recording, playback and navigation. It starts and stops manual,
 * continuous, automatic and timer recordings through RipManager, and sends navigation requests.
 * Each server answer goes through a revision check in LoadServerResponse, which then updates the
 * shared data model. Callbacks from rippers and from pushed server events are queued onto the UI
 * dispatcher. The sets of started, stopped and connected streams are shared and guarded by
 * _serversSynckLock. OnTormeraIsOperational must run first, and OnTormeraIsClosing tears down in a
 * fixed order and waits up to three seconds for rippers to report their stop.
 */
using IxroVex.TormeraServerAPI;
using IxroVex.AutoRipContext;
using SolneTor;
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroVex
{
	public abstract partial class RTBusinessLogic
	{
		#region commands implementation

		/// <summary>
		/// Called once the application is running: registers for critical operation checks and
		/// volume changes. OnTormeraIsClosing undoes both.
		/// </summary>
		public void OnTormeraIsOperational()
		{
			TormeraKernelBase.Features.registerTormeraDisturber(this);
			GlobalPlayer.GlobalPlayerControlsDataModel.Instance.addVolumeControlListener(this);
		}

		/// <summary>
		/// Packs the station into a keyed dictionary for RadioFavBsLogic. Only the name is
		/// JSON-escaped. Country code and url go in unchanged, and the stream type is stored as its
		/// integer enum value, not its name.
		/// </summary>
		public void AddManualFavoriteStation(string name, string mirrorUrl, string countryCode, int bitrate, eRadioStreamType streamType)
		{
			var values = new System.Collections.Generic.Dictionary<string, object>();
			values.Add("country", countryCode);
			values.Add("name", fastJSON.JsonSerializerUtil.EscapeString(name));
			values.Add("url", mirrorUrl);
			values.Add("bitrate", bitrate);
			values.Add("streamType", (int)streamType);
			RadioFavBsLogic.AddManualStation(values);
		}

		public void AddToFavListByDragAndDrop(DragDropManager.DropInfo dropInfo)
		{
			int sourceIndex;
			int destinationIndex;
			// The helper turns the drop into a source index and a destination index. Each index is
			// then resolved in its own subresource list, so a station dragged from one list can be
			// added to an entry of another.
			DragDropManager.DropInfo.defaultTranslateDragAndDropItems(dropInfo, out sourceIndex, out destinationIndex);			

			var srcItm = this._rtDataModel.GetItemFromSubResource(sourceIndex, dropInfo.DragInfo.Subresource);
			var dstItm = this._rtDataModel.GetItemFromSubResource(destinationIndex, dropInfo.Subresource);
			// If either index has no item behind it, for example a drop past the last row, no
			// station is added and nothing is reported.
			if (srcItm != null && dstItm != null)
			{
				RadioFavBsLogic.AddStationByDragAndDrop(srcItm.ItemID, dstItm.ItemID, dropInfo.DragInfo.Subresource, dropInfo.Subresource);
			}
		}

		/// <summary>
		/// Resolves both positions to items and passes their ids together with the direction.
		/// Moving index 5 to newIndex 2 gives isUp true, moving 2 to 5 gives false, and equal
		/// indexes also give false.
		/// </summary>
		public void MoveFavoriteStation(int index, int newIndex)
		{
			var sourceItm = this._rtDataModel.RipDataContext.TheList[index];
			var destinationItm = this._rtDataModel.RipDataContext.TheList[newIndex];
			if (sourceItm == null || destinationItm == null)
			{
				return;
			}
			bool isUp = newIndex < index;
			RadioFavBsLogic.MoveStation(sourceItm.ItemID, destinationItm.ItemID, isUp);
		}

		#endregion commands implementation

		#region ripping thread business logic

		/// <summary>
		/// Starts the ripping of the given items in recording mode.
		/// </summary>
		public void StartRTListItemRipping(System.Collections.Generic.List<RTListServerItem> listItems, bool continous)
		{
			// Without the RecordAndRipping feature the method returns before any dialog or item
			// change, so no item in the list is started.
			if (!TormeraKernelBase.FeaturesValidator.isFeatureAllowed(EnumTormeraFeatures.RecordAndRipping, true))
			{
				return;
			}

			// The cut-quality warning is only considered for non-continuous starts. Cancel aborts
			// the whole batch, "continuos" switches the batch to continuous mode, and any other
			// dialog answer keeps the requested mode.
			if (!continous && CheckCutWarning(listItems))
			{
				var ret = this.ShowCutWarningDlg();
				if (ret == eCutWarningReturnType.cancel)
					return;
				if (ret == eCutWarningReturnType.continuos)
					continous = true;
			}
			foreach (var itm in listItems)
			{
                // The limit is checked again before each item. Once
                // RipManager.RecordingStationsCount reaches the limit, the message is shown and
                // the rest of the batch is skipped, while items started earlier in the loop keep
                // running. When RecordingStationsLimitation has no value, no limit applies.
                if (RecordingStationsLimitation.HasValue && RecordingStationsLimitation.Value <= RipManager.RecordingStationsCount)
                {
					IxroVex.TaskDialogs.TaskDialog.ShowMessage(string.Format(BelsaTra.Utils.GUIUtils.GetStringResource("Message_ExceededRecordingStationsLimit"), RecordingStationsLimitation.Value));
					return;
				}

				if (continous)
				{
					// A continuous start resets the item's ContinuousAge to 0 before RipManager
					// receives its stream item.
					itm.ContinuousAge = 0;
				}

				RipManager.StartItemManual(itm.StreamItem, continous);
			}
		}

		/// <summary>
		/// Starts the ripping for a recording timer job.
		/// </summary>
		public void StartRecTimerJob(AutoRipContext.RecordingTimerJob recJob)
		{
			// Marking the job failed, instead of just returning, lets the recording timer logic
			// and its failed-jobs message see that this scheduled job did not run.
			if (!TormeraKernelBase.FeaturesValidator.isFeatureAllowed(EnumTormeraFeatures.RecordAndRipping, true))
			{
				recJob.RecordingStatus = eRecordingTimerStatus.failed;
				return;
			}

			RipManager.StartRecTimerItem(recJob);
		}

		/// <summary>
		/// Stops the ripping for a recording timer job.
		/// </summary>
		public void StopRecTimerJob(AutoRipContext.RecordingTimerJob recJob)
		{
			// The job's stream is stopped with the user_request stop code, so it takes the same
			// stop path as a user stopping a manual recording.
			RipManager.StopDownloading(recJob.StreamUID, ServerStopCode.user_request);			
		}

		/// <summary>
		/// Gets the stations to be ripped in automatic mode.
		/// </summary>
		public System.Collections.Generic.List<RTStreamItem> GetMassRippingSource(bool isMassRippingGenreFilterActive)
		{
			// If the server answer does not parse or carries no data, this stays empty and no
			// station is recorded.
			System.Collections.Generic.List<RTListServerItem> serverItemList = new System.Collections.Generic.List<RTListServerItem>();
			// Both left-side and mass-ripping restrictions are applied to the query. The genre
			// restriction is added only when the caller's genre filter flag is set.
			var parameters = this.QBuilder.GetFilterParams(restrictedMassRipping: true, restrictedForLeftSideList: true, restrictedMassRippingGenre: isMassRippingGenreFilterActive, resource: "radio", command: null);
			// Request() returns the server answer directly and it is parsed at once, so this
			// method waits for the server before returning. A result of another response type
			// becomes null through the as cast.
			var r = AutoRipServerListParser.ParseNewApiResponse(RadioAPI.MassRipping(MassRecordingUrl, parameters).Request()) as RadioViewServerResponse;
			if (r != null && r.Data != null)
			{
				// OfType drops every Data entry that is not an RTListServerItem. The genre is kept
				// in the data model, and OnTrackDone later stamps it on tracks ripped in automatic
				// mode.
				serverItemList = (System.Linq.Enumerable.OfType<RTListServerItem>(r.Data)).ToList();
				this._rtDataModel.RippingGenre = r.Genre;
			}

			System.Collections.Generic.List<RTStreamItem> list = (serverItemList.Select(p => p.StreamItem)).ToList();
			// Stream items that report themselves as invalid server items are removed, so the list
			// handed to RipManager can be shorter than the server's list.
			list.RemoveAll(x => x.IsInvalidServerItem());

			return list;
		}

		/// <summary>
		/// Starts the ripping in automatic mode.
		/// </summary>
		public void StartAutomatic(bool genreFilter)
		{
			
			// The source list is fetched synchronously before RipManager starts, and an empty list
			// is still passed on. The view only moves to the recording page when the last server
			// answer supplied a RecordingNavigationURL. The job limit model is then flagged active
			// until UpdateUIHelperOnStopAutomatic clears it.
			RipManager.StartAutomatic(GetMassRippingSource(genreFilter));

			if (!string.IsNullOrEmpty(this.RecordingNavigationURL))
			{
				var basePath = _serverRequestResurceRevisionHelper.GetBasePath("radio");
				this.navigationAPI.navigateTo(this.RecordingNavigationURL, basePath);
			}

			this._rtDataModel.JobLimitDataModel.IsMassRippingActive = true;
			this._rtDataModel.JobLimitDataModel.UpdateJobSectionStatus();
		}

		public void StopAutomatic()
		{
			RipManager.StopAutomatic();
		}

		public void StopManual()
		{
			RipManager.StopManual();
		}

		public virtual void StopAllRipping()
		{
			RipManager.StopAll();
		}

		public void StopAll()
		{
			// StopAll goes through the virtual StopAllRipping, so an override also applies here
			// and in closing, license-change and critical-operation stops.
			StopAllRipping();
		}

		public void StopCurrentJob()
		{
			// Unlike StopAll, this calls RipManager's separate automatic and manual stops, in that
			// order.
			StopAutomatic();
			StopManual();
		}

		public void UserStopRTItemRipping(System.Collections.Generic.List<RTListItem> listItem)
		{
			foreach (var itm in listItem)
			{
				// Only list entries that are downloading server items are handled. Each such
				// stream is first registered with FailedSrvManager and then stopped with
				// user_request. Any other entry is skipped silently.
				if (itm.IsDownloading && itm is RTListServerItem)
				{
					var srvItm = itm as RTListServerItem;
					FailedSrvManager.AddFailedServer(srvItm.StreamItem.StreamUID);
					RipManager.StopDownloading(srvItm.StreamItem.StreamUID, ServerStopCode.user_request);
				}
			}
		}

		public bool StartRTItemPlay(RTStreamItem item)
        {
            // Clearing the pause flag means the next pauseOrResumePlaying call always starts by
            // pausing, whatever state the previous stream left behind.
            _pauseListening = false;

			// A null item or a failed StartPlay returns false without any server report. Only a
			// successful start sends the station to the server's recently-played list with
			// new_state set to play.
			if (item != null && RipManager.StartPlay(item))
			{
                // Share information regarding which station the user chose and should be able to play
                var parameters = this.QBuilder.GetFilterParams(false, false, false, "radio");
                parameters.Add("new_state", "play");
                BroadcastAPI.AddStationLRU(item.StreamUID, parameters).Request();

                return true;
			}
            return false;
		}

		public void StopRTItemPlay()
		{
            _pauseListening = false;
            RipManager.StopPlay();
		}
		#endregion  ripping thread business logic

		#region UI bindings

		public void ShowSoftStopFinnishMessage(bool bForceStop)
		{
			this.showSoftStopFinnishMessageEvent(bForceStop);
		}

		public bool IsStartStopBtn_Start()
		{
			return this._rtDataModel.RippingButtonState == EnumRippingButtonState.Start;
		}

		/// <summary>
		/// The button only acts when it is not showing Start. If automatic servers are running, the
		/// dialog's answer picks the action. Stop now also stops processing of all ripped tracks,
		/// finish-and-stop begins a soft stop, and cancel ends a soft stop. Any other answer does
		/// nothing. With no automatic servers running, automatic mode is stopped directly.
		/// </summary>
		public void OnStopRippingButton()
		{
			if (this._rtDataModel.RippingButtonState != EnumRippingButtonState.Start)
			{
				int cnt = this.RipManager.AutomaticRunningServers;
				if (cnt > 0)
				{
					var dlgResult = this.ShowStopAllDialog(cnt);
					if (dlgResult == eStopAutomaticDialogReturnCode.stop_now)
					{
						this.RipManager.StopAutomatic();
						RippedTracksManager.Instance.stopProcessingAllRippedTracks();
					}
					else if (dlgResult == eStopAutomaticDialogReturnCode.finish_and_stop)
					{
						this.RipManager.Start_SoftStop();
					}
					else if (dlgResult == eStopAutomaticDialogReturnCode.cancel)
					{
						this.RipManager.Stop_SoftStop();
					}
				}
				else
				{
					this.RipManager.StopAutomatic();
				}
			}
		}

		#endregion UI bindings

		#region business logic utilities

		/// <summary>
		/// Returns true, meaning the warning must be shown, only when the user has not turned the
		/// warning off and at least one item is below the cut threshold. An empty list never
		/// triggers the warning.
		/// </summary>
		private bool CheckCutWarning(System.Collections.Generic.List<RTListServerItem> serverList)
		{
			if (_autoCfg.getDontBotherQualityWarning())
				return false;

			if (IsLimitThresholdOk(serverList))
				return false;

			return true;
		}

		/// <summary>
		/// Returns false at the first item whose CutQuality is below CUT_THRESHOLD and true when
		/// none is, which includes an empty list.
		/// </summary>
		private bool IsLimitThresholdOk(System.Collections.Generic.List<RTListServerItem> serverList)
		{
			foreach (var item in serverList)
			{
				if (item.StreamItem.CutQuality < CUT_THRESHOLD)
				{
					return false;
				}
			}
			return true;
		}

		protected void onPlayStarted()
		{
			// Mirrors the radio player's state into the shared player data model that
			// pauseOrResumePlaying later reads.
			this.playerDataModel.setPlayingState(GlobalPlayer.PlayingStateType.Playing);
		}

		protected void onPlayStopped()
		{
			this.playerDataModel.setPlayingState(GlobalPlayer.PlayingStateType.Idle);
		}

		private void OnLicenseChanged_OnUIThread()   
		{
			// The feature is checked again after a license change. If recording is no longer
			// allowed, every ripping thread is stopped through the overridable StopAllRipping.
			if (!TormeraKernelBase.FeaturesValidator.isFeatureAllowed(EnumTormeraFeatures.RecordAndRipping, false))
			{
				StopAllRipping();
			}
		}

		public void onLicenseChanged()
		{
			// Queues the check on the UI dispatcher, so the stop runs there rather than on the
			// thread that raised the license change.
			BelsaTra.Utils.UIDispatcher.BeginInvoke(OnLicenseChanged_OnUIThread);
		}

		protected void LoadSingleStationView(RTListServerItem stationDetail, bool isRefresh)
		{
			// Adds the current navigation type and favorites list name from the last full server
			// answer to the station details.
			this._rtDataModel.LoadSingleStationView(stationDetail, this.CurrentRadioNavigationType, this.CurrentFavLisName, isRefresh);
		}
		
		protected void LoadNavigationView(System.Collections.Generic.List<RTListItem> viewList, System.Collections.Generic.List<RTListItem> leftList, System.Collections.Generic.List<RTListItem> leftSideOwnItems, System.Collections.Generic.List<RTListItem> breadcurmbs, bool isrefresh)
		{
			// With an active search query, the first breadcrumb is marked as a search label.
			// NavigateToHistoryToolbarItem then reruns SearchQuery for it instead of following its
			// navigation URL.
			if (!string.IsNullOrEmpty(this.SearchQuery) && breadcurmbs != null && breadcurmbs.Count > 0)
			{
				((breadcurmbs[0] as RTListLabelItem)).NavType = eRadioViewNavigationType.search;
			}

			this._rtDataModel.LoadNormalView(viewList, leftList, leftSideOwnItems, breadcurmbs, isrefresh);
		}

		public void NewApiNavigateToSelectedItem(RTListItem item)
		{
			// The checks run in a fixed order: a pinbar item navigates to its URL, a server item
			// opens its single-station view, and anything else needs a non-empty NavigationUrl.
			// Otherwise nothing happens. The base path always comes from the item's resource name.
			string basePath = _serverRequestResurceRevisionHelper.GetBasePath(item.ResourceName);
			if (item is AutoRipContext.RTListPinbarItem)
			{
				var pinbarItem = item as AutoRipContext.RTListPinbarItem;
				this.navigationAPI.navigateTo(pinbarItem.NavigationUrl, basePath);
				return;
			}
			
			if (item is RTListServerItem)
			{
				var svItm = item as RTListServerItem;
				this.navigationAPI.singleStation(svItm.StreamItem, basePath);
				return;
			}

			if (!string.IsNullOrEmpty(item.NavigationUrl))
			{
                if (item is RTListArtistItem)
                {
                    // Artist items first set a new artist concept from their name and uid, so
                    // artist-related views can pick it up before the navigation starts.
                    TormeraConcept.setNewTormeraConcept(new TormeraConcept_Artist(item.Name, (item as RTListArtistItem).ArtistUID));
                }
				this.navigationAPI.navigateTo(item.NavigationUrl, basePath);
			}
		}
		
		public bool navigateFromArtistItem(TormeraConcept_Artist artist)
		{
			var artistUid = artist.ArtistUid;

			// With no uid on the concept, the artist name is looked up in the proposal cache or on
			// the server. If that yields nothing, the method returns false and does not navigate.
			if (string.IsNullOrEmpty(artistUid))
			{
				// Uid of concept empty -> search for uid
                var ap = BelsaTra.ArtistBrowser.SearchProposalItem.getArtistProposalFromCacheOrServer(artist.ArtistName);
                if (ap != null)
                    artistUid = ap.ArtistUid;
			}

			if (!string.IsNullOrEmpty(artistUid))
			{
                var basePath = _serverRequestResurceRevisionHelper.GetBasePath("artist");
				// The artist uid is appended to a fixed browse path and resolved against the base
				// path of the "artist" resource.
				navigationAPI.navigateTo("broadcast/radio/browse/HomeView/" + artistUid, basePath);
				
				return true;
			}
			return false;
		}

		public bool NewApiNavigate2SingleStation(RTStreamItem streamItem)
		{
			// A null stream item returns false and sends no request.
			if (streamItem != null)
			{
				this.navigationAPI.singleStation(streamItem, _serverRequestResurceRevisionHelper.GetBasePath("radio"));				
				return true;
			}
			return false;
		}

		public void NewApiNavigateHome()
		{			
			this.navigationAPI.navigateHome(false);
		}

		private void OnNewApiNavigateDone(BroadcastAPI broadCastResult)
		{
			using (new BelsaTra.BaseServices.DebugUtils.ScopedTraceNET("OnNewApiNavigateDone"))
			{
				// A parse result that is not a RadioViewServerResponse becomes null, which
				// LoadServerResponse only logs. Whether the load counts as a refresh depends
				// solely on the request type of the finished call.
				var rp = AutoRipServerListParser.ParseNewApiResponse(broadCastResult.Response) as RadioViewServerResponse;
				LoadServerResponse(rp, broadCastResult.RequestType == BroadcastAPI.eRequestType.refreshRequest);
				
			}
		}
		public void RequestShowsAndPodcasts(string streamUId)
		{
			// Each request method first clears the matching section with null data, so the
			// previous station's content is not shown while the new station's answer is pending.
			this._rtDataModel.RipDataContext.LoadShowsAndPodcastsForSingleView(null, false);
			this.navigationAPI.ShowsAndPodcasts(streamUId);
		}

		public void RequestSimilarStations(string streamUId)
		{
			this._rtDataModel.RipDataContext.LoadSuggestionForSingleView(null, false);
			this.navigationAPI.SuggestionStations(streamUId);
		}

		public void RequestFrequentlyPlayingArtists(string streamUId)
		{
			// Artists are cleared on the current single-station entry itself, while the other
			// sections are cleared through the data context or data model.
			this._rtDataModel.RipDataContext.CurrentSingleStation.LoadArtists(null);
			this.navigationAPI.FrequentlyPlayingArtists(streamUId);
		}

		public void RequestHistorySongs(string streamUId)
		{
			this._rtDataModel.LoadHistorySingleView(null, false);
			this.navigationAPI.TrackHistory(streamUId);
		}

		public void doServerRequest(ServerRequestType requestType, object parameter = null)
		{
			using (new BelsaTra.BaseServices.DebugUtils.ScopedTraceNET("TabRadioNormalView.doServerRequest"))
			{
				// A request type not listed in the switch is ignored.
				switch (requestType)
				{
					case ServerRequestType.refresh:
						this.refreshCurrentView();
						break;
					case ServerRequestType.home:
						this.NewApiNavigateHome();
						break;
					case ServerRequestType.search:
						var searchText = parameter as string;
						// A search needs more than two characters: "ab" is ignored and "abc" is
						// sent. A null or non-string parameter is ignored as well.
						if (!string.IsNullOrEmpty(searchText) && searchText.Length > 2)
						{
							this.NewApiNavigateSearch(searchText);
						}
						break;
					case ServerRequestType.navigate:
						// The parameter's runtime type picks the navigation, and the first
						// matching branch wins. A stream item opens its single-station view. A
						// string or a server item's NavigationUrl goes to singleStation without a
						// stream. Artist items list matching stations. Labels and dialog
						// navigations use their URL. Unknown types do nothing.
						if (parameter is RTStreamItem)
						{
							this.NewApiNavigate2SingleStation(parameter as RTStreamItem);
						}						
						else if (parameter is string)
						{
							this.navigationAPI.singleStation(null, parameter as string);
						}
						else if (parameter is RTListServerItem)
						{
							this.navigationAPI.singleStation(null, (parameter as RTListServerItem).NavigationUrl);
						}
						else if (parameter is RTListArtistItem_WithoutNavigation)
						{
							this.navigationAPI.stationsMatchingArtist((parameter as RTListArtistItem_WithoutNavigation).ArtistUID);
                        }
                        else if (parameter is RTListLabelItem)
                        {
                            this.navigationAPI.navigateTo(string.Empty, (parameter as RTListLabelItem).NavigationUrl);
						}
						else if (parameter is Dialog_API.BroadcastNavigation)
						{
							this.navigationAPI.navigateTo(string.Empty, (parameter as Dialog_API.BroadcastNavigation).NavigationURL);
						}
						else if (parameter is Dashboard.GlobalArtistItem)
						{
							this.navigationAPI.stationsMatchingArtist((parameter as Dashboard.GlobalArtistItem).ServerInfo.artistUID);
                        }
						break;
				}
			}
		}

		public void LoadServerResponse(RadioViewServerResponse response, bool isRefresh)
		{
			// Walks one server answer through the data model. A null answer only writes the END
			// log line. An answer with a stale revision is dropped before any state changes.
			// Otherwise, navigation state, counters, drop targets, filters and the left side are
			// updated, held-back replace events are applied, and the data goes to the view that
			// matches the answer's resource.
			using (new BelsaTra.BaseServices.DebugUtils.ScopedTraceNET("LoadServerResponse"))
			{
				if (response != null)
				{
					var resource = response.Resource;
					var revision = response.Revision;

					BelsaTra.Utils.Logger.Instance().WriteLog(
						BelsaTra.Utils.LogLevels.qaRadio,
						"BEGIN LoadServerResponse resource=" + resource + ", reviosn=" + revision);

					// The revision check comes before any field is written, so an out-of-date
					// answer changes no state and does not update the stored revision.
					if (!this._serverRequestResurceRevisionHelper.IsRevisionValid(resource, revision))
					{
						BelsaTra.Utils.Logger.Instance().WriteLog(
							BelsaTra.Utils.LogLevels.qaRadio,
							"IsRevisionValid returns FALSE resource =" + resource + ", revision=" + revision);

						return;
					}

					// A simple list answer only switches off the active-favorites flag and keeps
					// back state, favorites names, pin state and navigation type from the last
					// full answer.
					if (response.IsSimpleListViewResponse)
					{
						this._rtDataModel.IsCurrentFavlistActive = false;
					}
					else
					{
						this.IsBackEnabled = response.IsBackEnabled;
						this.CurrentFavLisName = response.CurrentFavoritesList;
						this.ActiveFavListName = response.ActiveFavoritesList;
						this.IsDeleteFavListEnabled = response.IsDeleteFavListEnabled;
						this.IsCurrentViewPinned = response.IsCurrentViewPinned;
						// The navigation type is written both to this class and to the data model.
						// Later routing, LoadSingleStationView and UpdateDataModel read the value
						// set here.
						this._rtDataModel.CurrentNavigationType = this.CurrentRadioNavigationType = response.RadioNavType;
						this._rtDataModel.RipDataContext.IsFavoritesView = response.RadioNavType == eRadioViewNavigationType.favorite;
						this.RecordingNavigationURL = response.RecordingStationsNavigationURL;

						// The current list is the active favorites list only in favorites
						// navigation, and only when the two names match ignoring case, so "Rock"
						// and "rock" count as the same list.
						this._rtDataModel.IsCurrentFavlistActive = this.CurrentRadioNavigationType == eRadioViewNavigationType.favorite
						  && string.Equals(this.CurrentFavLisName, Favorites.FavoritesDataModel.Instance.ActiveList?.Name, StringComparison.OrdinalIgnoreCase);
					}
					this._rtDataModel.RipDataContext.TotatlStations = response.TotalStationsCount;
					this._rtDataModel.RipDataContext.FilteredStations = response.FilterStationsCount;				
					this.MassRecordingUrl = response.MassRecordingUrl;
					this.SearchQuery = response.SearchQuery;
					// AllowedDropTarget maps a subresource name to the jData type names that may
					// be dropped on it. GetDragTarget, CanDropItem and IsDropOnListAllowed read
					// this map.
					this.AllowedDropTarget = response.DropTargetTypes;
					System.Collections.Generic.List<string> listOwnItemsTpes = null;
					// When the server sent these keys, the Artist type is added to what "data"
					// accepts and the FavList type to what "leftSideOwnItems" accepts. The lists
					// are changed in place, so the added names live in the map taken from the
					// answer.
					if (this.AllowedDropTarget.TryGetValue("data", out listOwnItemsTpes))
					{
						listOwnItemsTpes.Add(typeof(jData.broadcast.Artist).FullName);
					}
					if (this.AllowedDropTarget.TryGetValue("leftSideOwnItems", out listOwnItemsTpes))
					{
						listOwnItemsTpes.Add(typeof(jData.broadcast.FavList).FullName);
					}

					this._rtDataModel.MassRippingTitle = response.MassRecordingTitle;
	                // The restrictions must be loaded first, because the column view button state
	                // is read from their LayoutView right after.
	                this.LeftSideRestrictions.LoadFromServerResponse(response);
	                this._rtDataModel.ColumnViewButtonState = this.LeftSideRestrictions.LayoutView;

					this._rtDataModel.RipDataContext.UpdateLeftSide(this.LeftSideRestrictions, response.LeftSideList, response.LeftSideOwnList);
					// load sortFilters
					this._rtDataModel.ServerSideFilters.Clear();
					// The filters were cleared just before, so an answer without filters leaves
					// the list empty instead of keeping the previous view's filters.
					if (response.Filters != null && response.Filters.Count > 0)
					{
						this._rtDataModel.ServerSideFilters.AddRange(response.Filters);
					}
					// Parse main data response
					
					if (response.Data != null)
					{					
						// lst keeps the RTListItem entries of Data in their order. The
						// replacements keep the list length, so the write-back pairs the k-th
						// entry of lst with the k-th RTListItem slot. For Data [A, x, B], lst is
						// [A, B], and only indexes 0 and 2 are rewritten.
						var lst = (System.Linq.Enumerable.OfType<RTListItem>(response.Data)).ToList();					
						// Replace events held back for this revision are applied to a local copy;
						// the lists built below come again from response.Data.
						this.ApplyStoredReplaceItemsForCurrentView(lst, revision, resource);
						// The replacements go back into the answer, whose lists are built below.
						for (int i = 0, k = 0; i < response.Data.Count; i++) if (response.Data[i] is RTListItem) response.Data[i] = lst[k++];
					}

					// The resource names must match the ones passed to PauseResource,
					// ResumeResource and refreshCurrentView, spelling included, or the answer goes
					// to none of these views. The comparison is case-sensitive.
					if (resource.Equals("suggestion"))
					{
						this._rtDataModel.LoadSimilarStationsOnSingleView(response.Data, isRefresh);
					}
					else if (resource.Equals("artist"))
					{
						this._rtDataModel.LoadFrequentlyPlayingArtistsOnSingleView(response.Data);
					}
					else if (resource.Equals("showsAndPodcats"))
					{
						this._rtDataModel.LoadShowsAndPodcastsOnSingleView(response.Data, isRefresh);
					}
					else if (resource.Equals("songHistory"))
					{
						// The server history is stored first. The display list then merges it with
						// local tracks for LastSingleViewUID, following the station's
						// ShowOnlyLocalHistoryTracks flag. A history answer with null data changes
						// nothing.
						if (response.Data != null)
						{
							var serverList = (System.Linq.Enumerable.OfType<RTHistoryItem>(response.Data)).ToList();
							this.SongHistory.SetServerHistoryList(serverList);
							var diaplyList = this.SongHistory.GetDisplayList(this._rtDataModel.RipDataContext.CurrentSingleStation.ShowOnlyLocalHistoryTracks, this.LastSingleViewUID);
							this._rtDataModel.LoadHistorySingleView(diaplyList, isRefresh);
						}
					}
					else if (resource.Equals("radio"))
					{
						// A "radio" answer with station details opens the single-station view, one
						// without details but with data opens the navigation view, and one with
						// neither changes neither view.
						var stationDetail = response.StationDetails;
						System.Collections.Generic.List<RTListItem> viewList = null;
						if (response.Data != null)
						{
							viewList = (System.Linq.Enumerable.OfType<RTListItem>(response.Data)).ToList();
						}
						if (stationDetail != null)
						{
							BelsaTra.Utils.Logger.Instance().WriteLog(
								BelsaTra.Utils.LogLevels.qaRadio,
								"1.StationDetail StreamID=" + stationDetail.StreamItem.StreamID + ", itemID=" + stationDetail.ItemID);

							// If held-back replace events for this revision and "radio" yield
							// items, the last one replaces the station details taken from the
							// answer.
							var storedItmToBeReplaced = GetListForStoredReplaceItems(revision, "radio");
							if (storedItmToBeReplaced.Count > 0)
							{
								stationDetail = storedItmToBeReplaced[storedItmToBeReplaced.Count - 1] as RTListServerItem;
							}
							// LastSingleViewUID is set before the view loads, because later
							// history display lists are built for this uid.
							this.LastSingleViewUID = stationDetail.StreamItem.StreamUID;
							this.LoadSingleStationView(stationDetail, isRefresh);

							// Only a non-refresh load changes paused resources and requests
							// section data. The selected tab decides which sections stay live:
							// Suggestions resumes suggestion and artist, ShowsAndPodcasts resumes
							// only its own resource, and Playlists resumes songHistory and artist.
							// The others are paused and only the live ones are requested. Any
							// other tab requests nothing.
							if (this._rtDataModel.RipDataContext.CurrentSingleStation.SelectedTab == RadioSingleStationTab.Suggestions
								&& !isRefresh)
							{
								this.ResumeResource("suggestion");
								this.ResumeResource("artist");
								PauseResource("songHistory");
								PauseResource("showsAndPodcats");
								this.RequestSimilarStations(stationDetail.StreamItem.StreamUID);
								this.RequestFrequentlyPlayingArtists(stationDetail.StreamItem.StreamUID);
							}
							else if (this._rtDataModel.RipDataContext.CurrentSingleStation.SelectedTab == RadioSingleStationTab.ShowsAndPodcasts && !isRefresh)
							{
								this.ResumeResource("showsAndPodcats");
								PauseResource("songHistory");
								PauseResource("artist");
								PauseResource("suggestion");
								this.RequestShowsAndPodcasts(stationDetail.StreamItem.StreamUID);
							}
							else if (this._rtDataModel.RipDataContext.CurrentSingleStation.SelectedTab == RadioSingleStationTab.Playlists && !isRefresh)
							{
								this.ResumeResource("songHistory");
								this.ResumeResource("artist");
								PauseResource("showsAndPodcats");
								PauseResource("suggestion");
								this.RequestHistorySongs(stationDetail.StreamItem.StreamUID);
								this.RequestFrequentlyPlayingArtists(stationDetail.StreamItem.StreamUID);
							}
						}
						else if (viewList != null)
						{
							// Nav/Search view is visible
							PauseResource("songHistory");
							// In the list view all four single-station resources are paused and
							// LastSingleViewUID is cleared. Later history updates then skip the
							// single view until a station is opened again.
							PauseResource("artist");
							PauseResource("suggestion");
							PauseResource("showsAndPodcats");
							LastSingleViewUID = null;
							this._rtDataModel.RipDataContext.IsSingleStationViewVisible = false;
							// The search box keeps the query only while in search navigation.
							// Every other list view resets it to empty.
							if (this.CurrentRadioNavigationType == eRadioViewNavigationType.search)
							{
								this._rtDataModel.RipDataContext.resetSearchTextTo(this.SearchQuery);
							}
							else
							{
								this._rtDataModel.RipDataContext.resetSearchTextTo(string.Empty);
							}
							this.LoadNavigationView(viewList, response.LeftSideList, response.LeftSideOwnList, response.BreadcrumbList, isRefresh);

							// change playlist
							GlobalPlayer.GlobalPlayerControlsDataModel.Instance.replacePlaylists(this._rtDataModel.RipDataContext.RadioTabSingleStationViewPlaylist, this._rtDataModel.RipDataContext.RadioTabNormalViewPlaylist);
							// Both the global player and the item display model replace the
							// single-station playlist with the normal view's playlist, so playback
							// navigation follows the list now shown.
							SolneTor.GlobalItemDisplayDataModel.Instance.replacePlaylists(this._rtDataModel.RipDataContext.RadioTabSingleStationViewPlaylist, this._rtDataModel.RipDataContext.RadioTabNormalViewPlaylist);
						}
					}
					// The stored revision is only updated for answers that passed the revision
					// check, after the answer has been applied. A rejected answer returned earlier
					// and leaves it unchanged.
					this._serverRequestResurceRevisionHelper.UpdateRevision(response, isRefresh);

					// Buttons and sections are refreshed from the fields written above, so this
					// step must come last.
					UpdateDataModel();
				}
			}
			// The END line is written for every call, including a null answer and a rejected
			// revision.
			BelsaTra.Utils.Logger.Instance().WriteLog(
						BelsaTra.Utils.LogLevels.qaRadio,
						"END LoadServerResponse");
		}

		public void NewApiNavigateSearch(String txt)
		{
			this.navigationAPI.navigateSearch(txt);
		}

		public void NewNavigateBack()
		{
			this.navigationAPI.navigateBack();
		}

		public void NewApiNavigateToFavlist(Favorites.FavoriteListItem favlist)
		{
			this.navigationAPI.navigateTo(favlist);
		}

		private void UpdateDataModel()
		{
			// Refreshes the mass-ripping button from MassRecordingUrl, the favorites section, and
			// the pin state. Home is enabled whenever the navigation type is not main, while back
			// follows the server's IsBackEnabled.
			this._rtDataModel.UpdateStartMassRippingButtonState(this.MassRecordingUrl);
			this._rtDataModel.UpdateFavoriteSection(this.ActiveFavListName, this.CurrentFavLisName, this.IsDeleteFavListEnabled, this.CurrentRadioNavigationType);
			this.UpdatePinnedButton();
			this._rtDataModel.UpdateHomeAndBackButtonState(this.IsBackEnabled, this.CurrentRadioNavigationType != eRadioViewNavigationType.main);
		}

		private void OnTormeraSessionChanged(bool accountChanged)
		{
			// All of this runs on the UI dispatcher. Revisions and per-stream request numbers are
			// reset first, so answers for the new session are not checked against old counters.
			// Running rippers are then checked. Navigation only happens once the main view is
			// initialized: an account change goes home, anything else reloads the last view.
			UIDispatcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
			{
				this._serverRequestResurceRevisionHelper.ResetRevisions();
				BroadcastStreamAPI.resetRequestNumberForAllStreams();
				this.RipManager.CheckAllRippingItems_OnSessionChanged();
                if (this._rtDataModel.IsMainInit)
				{
                    if (accountChanged)
                        NewApiNavigateHome();
                    else
                        ReloadLastView();
                }
            }));
        }

		public void NavigateToHistoryToolbarItem(RTListLabelItem toolbarItem)
		{
			// A search label reruns the current SearchQuery rather than its own URL. Every other
			// label navigates to its URL against the "radio" base path.
			if (toolbarItem.NavType == eRadioViewNavigationType.search)
            {
                NewApiNavigateSearch(SearchQuery);
			}
			else
			{
				var basePath = _serverRequestResurceRevisionHelper.GetBasePath("radio");
				navigationAPI.navigateTo(toolbarItem.NavigationUrl, basePath);
			}
		}

		public void updateDownloadedBytes(string streamUID, long downloadedBytes, bool updateJobData)
		{
			// The job manager is notified synchronously on the caller's thread. The byte counter
			// in RipManager is updated later on the UI dispatcher.
			if (updateJobData) notifyJobManager(downloadedBytes);

			UIDispatcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
			{
				this.RipManager.UpdateDownloadedBytes(streamUID, downloadedBytes);
			}));
		}

		public void UpdateJustStartedState(string streamUID, bool justStatrted)
		{
			// Queues the just-started flag update on the UI dispatcher.
			UIDispatcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
			{
				this.RipManager.UpdateJustStarted(streamUID, justStatrted);
			}));
		}		

		public void onUpdateTrackName_WishHunting()
		{
			// Changed track names only matter to the server update while wish-hunting streams are
			// being filtered. The filter drops running items without a valid track, so a new track
			// name can change that result.
			if (ShowOnlyStreamsWithGreenArrowForWishHunting())
			{
				this.NotifyTormeraServerOnRecordingItems();
			}
		}

		public void UpdateUIHelperOnStopAutomatic()
		{
			// Returns the UI to its idle automatic state: Start button, mass-ripping button
			// re-evaluated, job stopped and not marked active, and no genre track filter.
			this._rtDataModel.RippingButtonState = EnumRippingButtonState.Start;
			this._rtDataModel.UpdateStartMassRippingButtonState(this.MassRecordingUrl);
			this._rtDataModel.JobLimitDataModel.IsMassRippingActive = false;
			this._rtDataModel.JobLimitDataModel.StopJob();
			this._rtDataModel.GenreTrackFilter = null;
		}

		public void UpdateHistorySongList(string streamUID)
		{
			// The history section is rebuilt only while a single station is visible. The
			// HasSongHistory flags on every visible server item for this uid are refreshed in all
			// cases.
			if (_rtDataModel.RipDataContext.IsSingleStationViewVisible && _rtDataModel.RipDataContext.CurrentSingleStation != null)
			{
				var diaplyList = SongHistory.GetDisplayList(_rtDataModel.RipDataContext.CurrentSingleStation.ShowOnlyLocalHistoryTracks, this.LastSingleViewUID);
				this._rtDataModel.LoadHistorySingleView(diaplyList, true);
			}

			foreach(var itm in _rtDataModel.RipDataContext.getAllVisibleServerItemsMatchingUid(streamUID))
			{
				itm.HasSongHistory = SongHistory.HasStreamHistory(streamUID);
			}
		}

		public void SendHistorySongToPPQ(HistoryTrack track)
		{
			// Only history tracks that carry ripped file data can be sent. Setting
			// isDownloadingFromHistoryList makes sendItemToPPQ keep the post-processing state on
			// this history track.
			var historyItem = track as HistoryItemWithAutoRipFileProperties;
			if (historyItem != null)
			{
				historyItem.rippedFileData.isDownloadingFromHistoryList = true;
				this.sendItemToPPQ(historyItem.rippedFileData, track);
			}			
		}	
		#endregion UI commands

		#region TormeraItemProvider

		protected override bool startActualPlayer(GlobalPlayer.ICustomLivePlayer customLivePlayer, GlobalPlayer.PlayableItem item)
		{
			RTStreamItem streamItem = null;
			// Only Radio_LivingItemDisplayData items carry a radio stream. Any other item passes
			// null, which makes StartRTItemPlay return false.
			if (item is Radio_LivingItemDisplayData)
			{
				streamItem = ((Radio_LivingItemDisplayData)item).RadioStreamItem;
			}
			return StartRTItemPlay(streamItem);
		}

		protected override void stopActualPlayer()
		{
			this.StopRTItemPlay();
		}

		public override void pauseOrResumePlaying()
		{
			// The pause flag toggles on every call and is passed to OnPlayPause. The displayed
			// state only swaps between Paused and Playing, so an Idle player stays Idle even
			// though the flag still toggles.
			_pauseListening = !_pauseListening;
			this.OnPlayPause(_pauseListening);
			if (this.playerDataModel.PlayingState == GlobalPlayer.PlayingStateType.Paused)
			{
				this.playerDataModel.setPlayingState(GlobalPlayer.PlayingStateType.Playing);
			}
			else if (this.playerDataModel.PlayingState == GlobalPlayer.PlayingStateType.Playing)
			{
				this.playerDataModel.setPlayingState(GlobalPlayer.PlayingStateType.Paused);
			}
		}

		/// <summary>
		/// A live radio stream has no track position, so there is no time or position to update.
		/// </summary>
		public override void updateTimeAndPosition()
		{
		}

		protected override bool seekTo(double percent)
		{
			// Seeking is not supported for live streams: every request reports false.
			return false;
		}

		#endregion   TormeraItemProvider

		#region public methods

		public void ApplyRadioStationsRestrictions(int totalStation, int stationsAvailableForBrowsing)
		{
			// Restrictions are reloaded from the config. The station counters are only taken from
			// the arguments outside the main view. The refresh then asks the server for a fresh
			// "radio" answer that reflects the new restrictions.
			this.RadioStationsRestrictions.LoadFromConfig(this.AutoRipCfg.getRadioStationsRestrictionsCfg());
            if (this.CurrentRadioNavigationType != eRadioViewNavigationType.main)
            {
                this._rtDataModel.RipDataContext.TotatlStations = totalStation;
                this._rtDataModel.RipDataContext.FilteredStations = stationsAvailableForBrowsing;
            }
			this.navigationAPI.refreshCurrentView("radio");
		}

		public void UpdatePinnedButton()
		{
			this._rtDataModel.RipDataContext.UpdatePinButton_API30(this.IsCurrentViewPinned);
        }

        public void PinLabel(RTListLabelItem lbl)
        {
            // Pins the given label by its item id. The current-view variants below pass a null id
            // instead.
            BroadcastAPI.PinItem(lbl.ItemID, QBuilder.GetResourceAndTilesParams("radio")).Request();
        }

        public void PinCurrentView()
        {
            // A null item id pins whatever view is currently shown. UnPinCurrentView uses the same
            // convention.
            BroadcastAPI.PinItem(null, QBuilder.GetResourceAndTilesParams("radio")).Request();
        }

        public void UnPinLabel(RTListLabelItem itm)
        {
            BroadcastAPI.UnPinItem(itm.ItemID, QBuilder.GetResourceAndTilesParams("radio")).Request();
        }

        public void UnPinCurrentView()
        {
            BroadcastAPI.UnPinItem(null, QBuilder.GetResourceAndTilesParams("radio")).Request();
        }
        public bool GetShowPinWarningMsg()
        {
            return _cmnCfg.getShowPinCategoriesWarningMessage();
        }

        public void SetShowPinWarningMsg(bool b)
        {
            _cmnCfg.setShowPinCategoriesWarningMessage(b);
        }
        #endregion public methods		

		#region internal method

		private void processAllStoppedServers()
		{			
			// Every queued stop is handled while the lock is held: the view and managers are
			// updated and the stream is removed from the started set. Clearing the queue
			// afterwards makes a second pass find nothing, so each stop is processed once.
			lock (_serversSynckLock)
			{
				BelsaTra.Utils.Logger.qaRadioLog.DebugFormat(
					string.Format("RTBL: process {0} stopped servers", _stoppedServers.Count));
				foreach (var srv in _stoppedServers)
				{
					this.ProcessedStoppedServer_OnMainThread(srv.Key, srv.Value);
					_startedServers.Remove(srv.Key);
				}
				_stoppedServers.Clear();
			}
		}

		private int getRunningServersCount()
		{
			// Reading under the same lock keeps the count consistent with processAllStoppedServers
			// removing streams.
			lock (_serversSynckLock)
			{				
				return _startedServers.Count;
			}
		}

		public void OnTormeraIsClosing()
		{
			// Teardown order: listeners and session events are removed first, so no new navigation
			// or disturber callbacks arrive. Then all ripping, wish hunting and ripped-track
			// processing are stopped, and only after that does the method wait for the rippers.
			GlobalPlayer.GlobalPlayerControlsDataModel.Instance.removeVolumeControlListener(this);
			TormeraKernelBase.Features.unregisterTormeraDisturber(this);
			TormeraSessions.TormeraSession.Instance.TormeraSessionChanged -= this.OnTormeraSessionChanged;
			this.StopAll();
			RipManager.StopWishHunting_OnExit();
			RippedTracksManager.Instance.Stop();

			// Holds the start time of the wait. The loop polls every 50 milliseconds and drains
			// the queued stops each time. It ends when no started stream remains or after 3
			// seconds, which is roughly 60 polls.
			var timeOutToExit = System.DateTime.Now;
			while (true)
			{
				BelsaTra.Utils.Logger.qaRadioLog.DebugFormat("RTBL: check stopping servers ...");
				this.processAllStoppedServers();
				var cnt = this.getRunningServersCount();
				if (cnt == 0)
				{
					BelsaTra.Utils.Logger.qaRadioLog.DebugFormat("RTBL: no (more) active ripping threads");
					break;
				}
				if ((System.DateTime.Now - timeOutToExit).TotalSeconds >= 3)
				{
					BelsaTra.Utils.Logger.qaRadioLog.DebugFormat("RTBL: Some ripping threads are not stopping normally, already waited 3 seconds, exit anyway");
					break;
				}
				System.Threading.Thread.Sleep(50);
			}

			// The notification thread is stopped only after the wait, so connection-end and cut
			// reports raised while rippers stopped can still be queued.
			_broadcastNotificationThread.Stop();

			// The timer list is saved after ripping has stopped, so job states changed by the stop
			// callbacks are included. The import cancellation is skipped when no token source
			// exists.
			this.RecordingTimerBusinessLogic.SaveListToXML();
			importBuffersFolderTokenSource?.Cancel();
		}

		public void SetTrackId(string streamUId, string trackId)
		{
			// Only a job that is currently running for this stream gets the track id. If none is
			// found, the update is dropped.
			UIDispatcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
			{
				var job = this.RecordingTimerBusinessLogic.FindRecordingJob(streamUId, eRecordingTimerStatus.running);
				if (job != null)
				{
					job.TrackId = trackId;
				}
			}));
		}

		private void ProcessedStoppedServer_OnMainThread(string streamUID, ServerStopCode stopCode)
		{
			BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.qaRadio, "ProcessedStoppedServer id=" + streamUID);

			// Running items are removed and playback is marked stopped before RipManager and the
			// timer logic learn the stop code, so their handlers see the stream already gone from
			// the view.
			_rtDataModel.RemoveRunningItems(streamUID);
			this.OnPlayStopped(streamUID);

			RipManager.OnRipperStopped(streamUID, stopCode);
			RecordingTimerBusinessLogic.RipperStopped(streamUID, stopCode);
		}

		public void onRipperStopped(string streamID, ServerStopCode stopCode)
		{
			lock (_serversSynckLock)
			{
				// The stop is only queued here, under the lock. Processing happens 50 milliseconds
				// later via the UI dispatcher, so several stops arriving close together are
				// usually drained by one pass, and later passes find an empty queue.
				_stoppedServers.Add(new System.Collections.Generic.KeyValuePair<string, ServerStopCode>(streamID, stopCode));
			}
			
			UIDispatcher.BeginInvoke(() =>
				{
					BelsaTra.Utils.DelayHelper.Delay(50, processAllStoppedServers);
				});
			// Unlike the queued processing, the media item helper is told about the stop right
			// away on the caller's thread.
			MediaItemIDHelper.OnStreamStopped(streamID);
		}

		public void reportMediaLoadItem_CutEndFailed(string streamUID, string songId, string medialoadItemID, string medialoadWishlistUID, string reason)
		{
			// Tracks that do not belong to a media-load item have no id and are not reported.
			if (string.IsNullOrEmpty(medialoadItemID))
			{
				return;
			}
			UIDispatcher.BeginInvoke(() =>
				{
					MediaItemIDHelper.OnTrackCutFailed(streamUID, songId, medialoadItemID, medialoadWishlistUID, reason);
				});
		}

		public ExtendedStreamData GetExtendedStreamBase(string streamUID)
		{
			// Requests the stream's mirrors from the server and parses the answer synchronously.
			return AutoRipServerListParser.ParseExtendedStreamBase(IxroVex.TormeraServerAPI.BroadcastStreamAPI.GetMirrors(streamUID).Request());
		}

		public void OnRipperStarted(string streamUID)
		{
			lock (_serversSynckLock)
			{
				// The started set is what OnTormeraIsClosing waits on. A stream enters it here and
				// leaves it when its queued stop is processed.
				_startedServers.Add(streamUID);
			}

			UIDispatcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
			{
				// A timer job waiting in the starting state for this stream moves to running on
				// the UI dispatcher. Streams without such a job leave the timer list untouched.
				var job = this.RecordingTimerBusinessLogic.FindRecordingJob(streamUID, eRecordingTimerStatus.starting);
				if (job != null)
				{
					job.RecordingStatus = eRecordingTimerStatus.running;
				}
			}));
		}

		public void onTrackDone(string streamUID, RippedFileData rippedFileData, bool streamIsOnlyListening)
		{
			// Hops to the UI dispatcher before any model or history state is touched.
			UIDispatcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
			{
				OnTrackDone(streamUID, rippedFileData, streamIsOnlyListening);
			}));			
		}
		
		private void OnTrackDone(string streamUID, RippedFileData rippedFileData, bool streamIsOnlyListening)
		{   
			// RipManager and the media item helper are informed first. Automatic rips are stamped
			// with the current mass-ripping genre. The track goes into local history and the
			// history view is refreshed. Tracks from listen-only streams stop there and are never
			// sent to post-processing.
			this.RipManager.OnTrackDone(streamUID);

			this.MediaItemIDHelper.ItemSentToPPQ(rippedFileData.streamUId, rippedFileData.songId, 
														rippedFileData.medialoadItemId, 
														rippedFileData.medialoadItemWishlistUid);

			BelsaTra.Utils.Logger.qaRadioLog.Debug(string.Format("OnTrackDone: fileName='{0}', streamId={1}", rippedFileData.rippedFilePath, rippedFileData.streamId));
			if (rippedFileData.isAutomatic)
			{
				rippedFileData.rippingGenre = this._rtDataModel.RippingGenre;
			}

			var historyItem = new HistoryItemWithAutoRipFileProperties(rippedFileData, streamIsOnlyListening);
			this.AddNonProcessedTrackToHistory(historyItem);
			this.onPPQHistoryItemRealigned(streamUID);

			if (!streamIsOnlyListening)
			{
				sendItemToPPQ(rippedFileData, historyItem);
			}
		}

		public void OnContinousRippingEnd(HistoryTrack historyItem)
		{
			UIDispatcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
			{
				// Adds the finished continuous-ripping track to local history on the UI dispatcher
				// and refreshes history views for its stream.
				SongHistory.AddToLocalHistoryist(historyItem);
				this.UpdateHistorySongList(historyItem.StreamUID);
			}));
		}

		public void LoadRecordingJobs(string defaultStationName)
		{
			using (new BelsaTra.BaseServices.DebugUtils.ScopedTraceNET("RTBusinessLogic.LoadRecordingJobs"))
			{
				// The list must be loaded before the scheduled tasks are verified and the station
				// names filled in, since both steps work on the loaded list.
				this.RecordingTimerBusinessLogic.LoadListFromXML();
				this.RecordingTimerBusinessLogic.VerifyScheduledTasks();
				this.RecordingTimerBusinessLogic.LoadStationsName(defaultStationName);
			}
		}

		private void ApplyStoredReplaceItemsForCurrentView(System.Collections.Generic.List<RTListItem> list, int revision, string livingObject)
		{
			// Each converted item replaces the first entry with the same ItemID at the same
			// position, so order and length stay the same. Items with no matching id are dropped.
			// If two events carry the same id, the later one overwrites the earlier replacement.
			var changedList = GetListForStoredReplaceItems(revision, livingObject);
			BelsaTra.Utils.Logger.qaRadioLog.DebugFormat(
				"ApplyStoredReplaceItemsForCurrentView: revsion={0}, livingObject={1}, changeList count={2}"
				, revision, livingObject, changedList.Count);
			changedList.ForEach(newItm =>
			{
				var item2Change = list.FirstOrDefault((itm) => { return itm.ItemID == newItm.ItemID; });
				if (item2Change != null)
				{
					BelsaTra.Utils.Logger.qaRadioLog.DebugFormat(
						"ItemToBeChanged \r\n\t" + item2Change.ToString());
					BelsaTra.Utils.Logger.qaRadioLog.DebugFormat(
						"NewItem \r\n\t" + newItm.ToString());

					int idx = list.IndexOf(item2Change);
					if (idx != -1)
					{
						list.RemoveAt(idx);
						list.Insert(idx, newItm);
					}
				}
			});
			BelsaTra.Utils.Logger.qaRadioLog.DebugFormat(
				"replaceItemsQueue after replace:{0}",
			   _replaceItemsQueue.Count);
		}

		private System.Collections.Generic.List<RTListItem> GetListForStoredReplaceItems(int currentReviosn, string resource)
		{
			// Works on one resource at a time. Events older than currentReviosn are discarded,
			// events with exactly that revision are converted and then removed, and newer ones
			// stay queued. With queued revisions 3, 5 and 7 and a current revision of 5, 3 is
			// dropped, 5 is returned and 7 waits. Other resources' events are untouched.
			System.Collections.Generic.List<RTListItem> changeList = new System.Collections.Generic.List<RTListItem>();
			//  remove all items with older revision than currentReviosn
			_replaceItemsQueue.RemoveAll(rplItm => 
				((jData.events.LivingAPIEventBase)rplItm).revision < currentReviosn 
				&& ((jData.events.LivingAPIEventBase)rplItm).resource == resource);

			_replaceItemsQueue.ForEach(rplItm =>
				{
					if (currentReviosn == ((jData.events.LivingAPIEventBase)rplItm).revision
						&&  ((jData.events.LivingAPIEventBase)rplItm).resource == resource)
					{
						changeList.AddRange(ReplaceItemsDataToRTListServerItemList(rplItm));
					}
				});
			// remove all items with current revision 
			_replaceItemsQueue.RemoveAll(rplItm => 
				((jData.events.LivingAPIEventBase)rplItm).revision == currentReviosn 
				&& ((jData.events.LivingAPIEventBase)rplItm).resource == resource);
			return changeList;
		}
		
		public static System.Collections.Generic.List<RTListItem> ReplaceItemsDataToRTListServerItemList(jData.events.List.ReplaceItems replaceItems)
		{
			System.Collections.Generic.List<RTListItem> listItems = new System.Collections.Generic.List<RTListItem>();
			// OfType skips data entries that are not stream list items.
			foreach (var itm in (System.Linq.Enumerable.OfType<jData.broadcast.radio.StreamListItem>(replaceItems.data)))
			{
				// An entry with a stream and currently-playing data has a zero or negative age
				// raised to 1. The event's own data is changed in place.
				if (itm.stream != null && itm.currentlyPlaying != null
					&& itm.currentlyPlaying.age <= 0)
				{
					itm.currentlyPlaying.age = 1;
				}
				var serverItem = new RTListServerItem(itm);
				// Each item is tagged with the event's resource, so later handlers know which list
				// it belongs to.
				serverItem.ResourceName = ((jData.events.LivingAPIEventBase)replaceItems).resource;
				listItems.Add(serverItem);
			}
			return listItems;
		}

		private void RefreshEventHandler(jData.events.List.RefreshList refreshApi)
		{
			// A refresh event only triggers a new request when its revision passes the event
			// variant of the revision check. Otherwise it is ignored.
			if (this._serverRequestResurceRevisionHelper.IsRevisionValid(((jData.events.LivingAPIEventBase)refreshApi).resource, ((jData.events.LivingAPIEventBase)refreshApi).revision, isEvent: true))
			{
				this.navigationAPI.refreshCurrentView(((jData.events.LivingAPIEventBase)refreshApi).resource);
			}
		}

		private void ReplaceEventHandler(jData.events.List.ReplaceItems replaceApi)
		{
			// Compares the event with the revision of the last accepted answer. A newer event, for
			// example 5 against 4, waits in the queue until an answer with revision 5 arrives. An
			// equal one is applied to the shown list at once. An older one is dropped.
			int currentRevision = _serverRequestResurceRevisionHelper.GetRevision(((jData.events.LivingAPIEventBase)replaceApi).resource);
			if (((jData.events.LivingAPIEventBase)replaceApi).revision > currentRevision)
			{
				this._replaceItemsQueue.Add(replaceApi);
			}
			else if (((jData.events.LivingAPIEventBase)replaceApi).revision == currentRevision)
			{
				var changedList = ReplaceItemsDataToRTListServerItemList(replaceApi);
				_rtDataModel.ReplaceListHandler(changedList, ((jData.events.LivingAPIEventBase)replaceApi).resource);
			}
		}


		public void ExternalReplaceItemsEventHandler(System.Collections.Generic.List<RTListItem> changedList, string resource)
		{
			_rtDataModel.ReplaceListHandler(changedList, resource);
		}

		private void TormeraMessageEventsHandler(jData.events.TormeraAPIEventBase tormeraEvent)
		{
			// The first matching event type wins, and its handler is queued on the UI dispatcher.
			// A StartListen without stream data and any unlisted event type are ignored.
			var replaceApi = tormeraEvent as jData.events.List.ReplaceItems;
            if (replaceApi != null)
            {
				UIDispatcher.BeginInvoke(() =>
				{
					this.ReplaceEventHandler(replaceApi);
				});
                return;
            }

			var refreshApi = tormeraEvent as jData.events.List.RefreshList;
			if (refreshApi != null)
			{
				UIDispatcher.BeginInvoke(() =>
				{
					this.RefreshEventHandler(refreshApi);
				});
				return;
			}

			var trackBeginApi = tormeraEvent as jData.events.TrackBeginBase;
			if (trackBeginApi != null)
			{
				UIDispatcher.BeginInvoke(() =>
				{
					RipManager.HandleTrackBeginEvent(trackBeginApi);
				});
				return;
			}

			var trackEndApi = tormeraEvent as jData.events.TrackEndBase;
			if (trackEndApi != null)
			{
				UIDispatcher.BeginInvoke(() =>
				{
					RipManager.HandleTrackEndEvent(trackEndApi);
				});
				return;
			}

			var tr = tormeraEvent as jData.events.TrackBaseRealignment;
			if (tr != null)
			{
				UIDispatcher.BeginInvoke(() =>
				{
					RipManager.HandleTCREvent(tr);
				});
				return;
			}

			var startListenEvent = tormeraEvent as jData.events.StartListen;
			if (startListenEvent != null && startListenEvent.stream != null)
			{
				UIDispatcher.BeginInvoke(() =>
				{
					StartListen_EventHandler(startListenEvent.stream);
				});
				return;
			}

			var stopListenEvent = tormeraEvent as jData.events.StopListen;
			if (stopListenEvent != null)
			{
				UIDispatcher.BeginInvoke(() =>
				{
					RipManager.StopListenEventHandler(stopListenEvent.streamUID);
				});
				return;
			}
		}

		private void StartListen_EventHandler(jData.broadcaststream.radio.ExtendedStreambase streamData)
		{
			// Without the recording feature a start-listen event only writes a log line and no
			// wish hunting is started.
			if (!TormeraKernelBase.FeaturesValidator.isFeatureAllowed(EnumTormeraFeatures.RecordAndRipping, true))
			{
				var logMessage = "StartListen_EventHandler - Skip start wish-hunting for streamUID=" + streamData.streamUID + " because FEATURE IS NOT ALLOWED";
				BelsaTra.Utils.Logger.qaRadioLog.Info(logMessage);
				return;
			}

			RipManager.StartListenEventHandler(streamData);
		}

		public void ShowFailedRecordingJobMessage()
		{
			// An empty message means no failed jobs, and the event is not raised.
			var txt = this.RecordingTimerBusinessLogic.RecordingTimerDataModel.FailedJobsMessage();
			if (!string.IsNullOrEmpty(txt))
			{
				this.showRecordingJobFailedMessageEvent(txt);
			}
		}

		private void NotifyTormeraServerOnRecordingItems()
		{
			// The server update runs 500 milliseconds later, via the UI dispatcher.
			DelayHelper.Delay(500, delayNotifyTormeraServerOnRecordingItems);
		}

		private void delayNotifyTormeraServerOnRecordingItems()
		{
			UIDispatcher.BeginInvoke(updateServerOnRecordingItems);
		}

		private void updateServerOnRecordingItems()
		{
			System.Collections.Generic.List<string> wishHunting = null;
			System.Collections.Generic.List<string> recording = null;
			System.Collections.Generic.List<string> massRippingUids = null;
			lock (_serversSynckLock)
			{
				// The three uid lists are copied under the lock, split by recording type. Later
				// changes to _connectedServers do not affect the update being built.
				wishHunting = (System.Linq.Enumerable.Where(_connectedServers, p => p.Value == eRecordRipType.whislist).Select(p => p.Key)).ToList();
				recording = (System.Linq.Enumerable.Where(_connectedServers, p => p.Value == eRecordRipType.manual).Select(p => p.Key)).ToList();
				massRippingUids = (System.Linq.Enumerable.Where(_connectedServers, p => p.Value == eRecordRipType.automatic).Select(p => p.Key)).ToList();
			}
			if (ShowOnlyStreamsWithGreenArrowForWishHunting())
			{
				// Iterating over an array copy allows uids to be removed from wishHunting inside
				// the loop. Uids without a running item, or whose item has no valid track, are not
				// reported.
				foreach (var uid in wishHunting.ToArray())
				{
					var runItem = _rtDataModel.GetRunningItem(uid);
					if (runItem == null || !runItem.HasValidTrack)
					{
						wishHunting.Remove(uid);
					}
				}
			}
			BelsaTra.Utils.Logger.Instance().WriteLog(
				BelsaTra.Utils.LogLevels.qaRadio,
				string.Format("NotifyTormeraServerOnRecordingItems: recording={0}, wishHunting={1},massRecordingUIDS={2}"
				, recording.Count, wishHunting.Count, massRippingUids.Count));

			var param = new System.Collections.Generic.Dictionary<string, object>();
			param.Add("recording", recording);
			param.Add("wishHunting", wishHunting);
			param.Add("massripping", massRippingUids);
			// Only the first key of the "radio" resource parameters and its value are copied into
			// the request.
			param.Add(QBuilder.GetResourceAndTilesParams("radio").GetKey(0), QBuilder.GetResourceAndTilesParams("radio")[QBuilder.GetResourceAndTilesParams("radio").GetKey(0)]);
			// The update is sent on the thread pool and its result is not awaited or read.
			System.Threading.Tasks.Task.Run<Object>(() =>
			{
				return IxroVex.TormeraServerAPI.RadioAPI.UpdateRecording(param).Request();
			});
		}
		public async System.Threading.Tasks.Task<System.Collections.Generic.List<RTStreamItem>> LoadStreamsForRecordingJobs(System.Collections.Generic.List<string> streamUid)
		{
			System.Collections.Generic.Dictionary<string, Object> requestParams = new System.Collections.Generic.Dictionary<string, Object>();
			var resourceAndClientLang = QBuilder.GetResourceAndTilesParams("radio");
			requestParams.Add("items", streamUid);
			// Only the first value stored under the first resource parameter key is sent next to
			// the requested uids.
			requestParams.Add(resourceAndClientLang.GetKey(0), resourceAndClientLang.GetValues(0)[0]);

			System.Collections.Generic.List<RTStreamItem> returnList = new System.Collections.Generic.List<RTStreamItem>();

			var ret = await BelsaTra.Utils.TaskUtil.Exec("ResolveRecordingJob", () => { return IxroVex.TormeraServerAPI.RadioAPI.ResolveRecordingJob(requestParams).Request(); });
			// If the answer is not a StreamsList, for example a null result, an empty list is
			// returned.
			var serverStreamsList = ret as jData.broadcast.radio.StreamsList;
            if (serverStreamsList != null)
			    returnList.AddRange(serverStreamsList.streams.Select((s) => { return new RTStreamItem(s); }));
			return returnList;
		}
		
		public void UpdateAvailableStations(RadioStationsRestrictionsDataModel dt, 
			bool isBrowsingSettingsChanged, bool isMassRippingSettingsChanged)
		{
			// Nothing is requested unless one of the two settings changed. Both queries use a
			// QueryBuilder built from the given restrictions.
			if (isBrowsingSettingsChanged || isMassRippingSettingsChanged)
			{
				var q = new IxroVex.AutoRipContext.QueryBuilder(dt, null, null, null);

				jData.broadcast.radio.StreamCount ret = null;
				if (isBrowsingSettingsChanged)
				{
					ret = IxroVex.TormeraServerAPI.RadioAPI.Count(q.GetFilterParams(restrictedMassRipping: false, restrictedForLeftSideList: false, restrictedMassRippingGenre: false, resource: "radio")).Request() as jData.broadcast.radio.StreamCount;
					if (ret != null)
					{
                        dt.TotalStations = ret.total_count;
                        dt.StationsAvailableForBrowsing = ret.filtered_count;
					}
				}
				if (isMassRippingSettingsChanged)
				{
					// The mass-ripping count runs after the browsing count, so when both settings
					// changed, TotalStations ends up with the mass-ripping query's total.
					ret = IxroVex.TormeraServerAPI.RadioAPI.Count(q.GetFilterParams(restrictedMassRipping: true, restrictedForLeftSideList: false, restrictedMassRippingGenre: false, resource: "radio")).Request() as jData.broadcast.radio.StreamCount;
					if (ret != null)
					{
                        dt.TotalStations = ret.total_count;
                        dt.StationsAvailableForMassRecording = ret.filtered_count;
					}
				}
			}
		}

		public void UDE_ReportPlayState(string streamUId, bool start)
		{
			int? totalPlayed = null;
			
			// Tracks play time per stream. Starting a different stream records the start time,
			// while stopping the stream that is playing gives the seconds since its start, for
			// example 150 for two and a half minutes. Stopping any other uid reports no duration,
			// and every stop clears the current uid.
			if (start)
			{
				// A reconnect of the stream playing already keeps its start time.
				if (this.currentPlayingStreamUID != streamUId) this.lastPlayStarted = System.DateTime.Now;
				this.currentPlayingStreamUID = streamUId;
			}
			else
			{
				if (this.currentPlayingStreamUID == streamUId)
				{
					totalPlayed = (int)(System.DateTime.Now - this.lastPlayStarted).TotalSeconds;
				}
				this.currentPlayingStreamUID = string.Empty;
			}
			
			UserDataEvents.RadioStationPlay(streamUId, start, totalPlayed);
		}

		/// <summary>
		/// Shared state of UDE_ReportPlayState: the uid playing now and when it started.
		/// </summary>
		private string currentPlayingStreamUID = string.Empty;
		private System.DateTime lastPlayStarted;

		public void ReportRecordStateToTormeraServer(string streamUId, eRecordRipType recType, bool start)
		{
			int runningAutomaticRipping = 0;
			int totalRunningRipping = 0;
			// A start records or overwrites the stream's recording type and a stop removes it.
			// Both counts are taken under the same lock, so they describe the same state.
			lock (_serversSynckLock)
			{
				if (start)
				{
					_connectedServers[streamUId] = recType;
				}
				else
				{
					_connectedServers.Remove(streamUId);
				}
				totalRunningRipping = _connectedServers.Count;
				runningAutomaticRipping = (from i in _connectedServers where i.Value == eRecordRipType.automatic select i).Count();
			}

			BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.qaReport,
				string.Format("ReportRecordStateToTormeraServer streamUId={0}, recType={1}, start={2}, totalConnected={3}"
				, streamUId, recType, start, totalRunningRipping));

			// The automatic counter shown in the UI comes from the connected set, not from
			// RipManager.
			this._rtDataModel.AutomaticStationsCounter = runningAutomaticRipping;

			// Every start or stop of a recording schedules the delayed recording-items update to
			// the server.
			this.NotifyTormeraServerOnRecordingItems();
		}
		
		public void reportConnectState(string streamUId, string stationUId, string mirrorUrl, eRecordRipType recType, bool isPlay)
		{
			BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.qaRadio,
				string.Format("reportConnectState streamUId={0}, mirrorUrl={1}, recType={2}, isPlay={3}"
				, streamUId, mirrorUrl, recType, isPlay));
			// The connect event is always sent with true. Play time and recording state are only
			// reported when isPlay is set or a recording type other than none is given.
			UserDataEvents.RadioStationConnect(streamUId, stationUId, mirrorUrl, true);
			
			if (isPlay)
			{
				this.UDE_ReportPlayState(streamUId, start: true);
            }
			if (recType != eRecordRipType.none)
			{
				ReportRecordStateToTormeraServer(streamUId, recType, true);
				UserDataEvents.RadioStationRecord(streamUId, recType, true);
			}
		}

		public void ReportDisconnectState(string streamUId, eRecordRipType recType, bool isPlay, ServerStopCode stopCode)
		{
			BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.qaReport,
				string.Format("ReportDisconnectState streamUId={0}, recType={1}, stopCode={2}, isPlay={3}"
				,streamUId, recType, stopCode, isPlay));
			// Mirrors reportConnectState in reverse. The play and recording ends are reported
			// first, and the disconnect event carries the stop code's name.
			if (isPlay)
			{
				this.UDE_ReportPlayState(streamUId, start:false);
			}
			if (recType != eRecordRipType.none)
			{
				ReportRecordStateToTormeraServer(streamUId, recType, false);
				UserDataEvents.RadioStationRecord(streamUId, recType, false);
			}
			UserDataEvents.RadioStationDisconnect(streamUId, stopCode.ToString());
		}

		public void ChangeStationsSorting(eStationsSortType sortType)
		{
			// Only a change of sort type is saved in the config, applied to the shared
			// QueryBuilder setting and followed by a refresh. Picking the current sort does
			// nothing.
			if (!QueryBuilder.SortType.Equals(sortType))
			{
				this._autoCfg.setSortType((int)sortType);
				QueryBuilder.SortType = sortType;
				this.navigationAPI.refreshCurrentView("radio");
			}
		}
		public void ChangeLeftSideRestrictionValue(string newValue, string newLeftSideOwnItems)
		{
			// The restrictions object reports whether the values really changed, and the view is
			// only reloaded then.
			if (this.LeftSideRestrictions.ChangeRestrictionValues(newValue, newLeftSideOwnItems))
			{
				ApplyLeftSideRestriction();
			}
		}

		public void ChangeLeftSideNavigationType(eLeftSideNavigationType newType)
		{
			// A changed navigation type marks the left-side column tab as changed and goes home
			// without the force flag.
			if (this.LeftSideRestrictions.ChangeRestrictionType(newType))
			{
				this._rtDataModel.IsLeftSideColumnTabChanged = true;
				this.navigationAPI.navigateHome(false);
			}
		}

		public void ChangeLayoutView()
		{
			if (this.LeftSideRestrictions.ChangeLayoutView())
			{
				ApplyLeftSideRestriction();
            }
        }

		public void ApplyLeftSideRestriction()
		{
			// The current navigation type decides how to reload. Search reruns the query and main
			// reloads home, both with their force flag set. Every other type re-applies the
			// restriction through the navigation API.
			switch (this.CurrentRadioNavigationType)
			{
				case eRadioViewNavigationType.search:
					this.navigationAPI.navigateSearch(this.SearchQuery, true);
					break;
				case eRadioViewNavigationType.main:
					this.navigationAPI.navigateHome(true);
					break;
				default:
					this.navigationAPI.applyLeftSideRestriction();
					break;
			}
		}

		private void ReloadLastView()
		{
			// An open single station is requested again with no stream item, only the "radio" base
			// path. The main and search views rerun their own navigation. Any other view navigates
			// with a null URL.
			if (this._rtDataModel.RipDataContext.IsSingleStationViewVisible)
			{
				this.navigationAPI.singleStation(null, this._serverRequestResurceRevisionHelper.GetBasePath("radio"));
			}
			else
			{
				if (this.CurrentRadioNavigationType == eRadioViewNavigationType.main)
				{
					this.NewApiNavigateHome();
				}
				else if (this.CurrentRadioNavigationType == eRadioViewNavigationType.search)
				{
					this.NewApiNavigateSearch(this.SearchQuery);
				}
				else
				{
					this.navigationAPI.navigateTo(null, _serverRequestResurceRevisionHelper.GetBasePath("radio"));
				}
			}
			// After the reload the server is also told again which streams are recording.
			this.NotifyTormeraServerOnRecordingItems();
		}

		#endregion internal method

		#region UI bindings

		public DragDropManager.DragInfo.eDropTarget GetDragTarget(DragDropManager.DropInfo dropInfo)
		{
			// OnItem means the destination list allows the source type, and ReOrder means the
			// destination item accepts it. When both hold, the result is OnItemAndReOrder, and
			// when neither holds it is NoDrop.
			DragDropManager.DragInfo.eDropTarget target = DragDropManager.DragInfo.eDropTarget.NoDrop;

			int sourceIndex = dropInfo.DragInfo.Index;
			int destinationIndex = dropInfo.InsertIndex;
			string dstResourceName = dropInfo.Subresource;
			string srcResourceName = dropInfo.DragInfo.Subresource;
			var srcItm = this._rtDataModel.GetItemFromSubResource(sourceIndex, srcResourceName);
			var dstItm = this._rtDataModel.GetItemFromSubResource(destinationIndex, dstResourceName);
			System.Collections.Generic.List<string> allowedTypeList = null;
			if (this.AllowedDropTarget != null && this.AllowedDropTarget.TryGetValue(dstResourceName, out allowedTypeList))
			{
				if (srcItm != null && allowedTypeList.Contains(srcItm.JDataClassName))
				{
					target = DragDropManager.DragInfo.eDropTarget.OnItem;
				}
			}
			if (srcItm != null && dstItm != null && dstItm.DropTargetForTypes.Contains(srcItm.JDataClassName))
			{
				if (target == DragDropManager.DragInfo.eDropTarget.OnItem)
				{
					target = DragDropManager.DragInfo.eDropTarget.OnItemAndReOrder;
				}
				else
				{
					target = DragDropManager.DragInfo.eDropTarget.ReOrder;
				}
			}

			// if drop target is empty space and list resource is restricted
			// we have to mark drop source as NoDrop, to abort transaction
			if (dropInfo.DropOnEmptySpace && !IsDropOnListAllowed(srcResourceName))
			{
				// Only the drag info is changed here, to abort the transaction when dropping on
				// empty space of a list without allowed types. The returned target keeps its
				// computed value.
				dropInfo.DragInfo.DropTarget = DragDropManager.DragInfo.eDropTarget.NoDrop;
			}

			return target;
		}

		public bool CanDragItem(DragDropManager.DragInfo dragInfo)
		{
			var dragItm = this._rtDataModel.GetItemFromSubResource(dragInfo.Index, dragInfo.Subresource);
			// A missing item cannot be dragged. Otherwise the item's own IsDragSource flag
			// decides.
			return dragItm != null && dragItm.IsDragSource;
		}

		public bool CanDropItem(DragDropManager.DropInfo dropInfo)
		{
			int srcIdx = -1;
			int dstIdx = -1;
			// A drop onto a draggable item, not onto empty space, is a reorder. It is allowed when
			// the target item accepts the dragged item's type, and refused when either item is
			// missing.
			DragDropManager.DropInfo.defaultTranslateDragAndDropItems(dropInfo, out srcIdx, out dstIdx);

			// if we have to reorder items
			if (!dropInfo.DropOnEmptySpace
				&& dropInfo.DropSourceItemPosition == DragDropManager.DropInfo.eDropSourceItemPosition.OnDragableItem)
			{
				var dragItm = this._rtDataModel.GetItemFromSubResource(srcIdx, dropInfo.DragInfo.Subresource);
				var dropItm = this._rtDataModel.GetItemFromSubResource(dstIdx, dropInfo.Subresource);

				if (dragItm != null && dropItm != null)
				{
					return dropItm.DropTargetForTypes.Contains(dragItm.JDataClassName);
				}
			}
			else // We need to add station
			{
				// if drag manager provides target list, we have to check
				// if this item is in the provided list
				System.Collections.Generic.List<string> allowedTypeList = null;
				// A drop on empty space or off an item is an add. It needs the dragged item and a
				// list of allowed types for the destination subresource that contains the dragged
				// item's type.
				var dragItm = this._rtDataModel.GetItemFromSubResource(srcIdx, dropInfo.DragInfo.Subresource);
				if (dragItm != null
					&& this.AllowedDropTarget != null
					&& this.AllowedDropTarget.TryGetValue(dropInfo.Subresource, out allowedTypeList)
					&& allowedTypeList.Contains(dragItm.JDataClassName))
				{
					return true;
				}

				return false;
			}

			return false;
		}

		public bool IsDropOnListAllowed(string resourceName)
		{
			System.Collections.Generic.List<string> allowedTypeList = null;
			// Allowed only when the map has a non-null, non-empty type list for this resource. A
			// missing map or key gives false.
			if (this.AllowedDropTarget != null
				&& this.AllowedDropTarget.TryGetValue(resourceName, out allowedTypeList)
				&& allowedTypeList != null
				&& allowedTypeList.Count > 0)
			{
				return true;
			}

			return false;
		}

		public void refreshCurrentView()
		{
			// The "radio" list is always refreshed. While a single station is visible, its
			// suggestion and shows sections are refreshed too, but only those whose stored
			// revision is above zero.
			this.navigationAPI.refreshCurrentView("radio");
			// For Single VIew
			if (this._rtDataModel.RipDataContext.CurrentSingleStation != null
				&& this._rtDataModel.RipDataContext.CurrentSingleStation.IsViewVisible)
			{
				if (this._serverRequestResurceRevisionHelper.GetRevision("suggestion") > 0)
				{
					this.navigationAPI.refreshCurrentView("suggestion");
				}
				if (this._serverRequestResurceRevisionHelper.GetRevision("showsAndPodcats") > 0)
				{
					this.navigationAPI.refreshCurrentView("showsAndPodcats");
				}
			}
		}

		public void SearchMoreMusicForAnServerItem(RTListServerItem itm)
		{
			// Each search helper does nothing when no search starter instance is available.
			global::Search.IGUISearchStarter searchStarter = IxroVex.Search.GUISearchStarter.Instance;
			if (searchStarter != null)
			{
				searchStarter.startSearchForStation(itm.StreamItem);				 
			}
		}

		public void SearchMoreMusicForArtistAndTitle(string artist, string title)
		{
			global::Search.IGUISearchStarter searchStarter = IxroVex.Search.GUISearchStarter.Instance;
			if (searchStarter != null && !string.IsNullOrEmpty(artist) && !string.IsNullOrEmpty(title))
			{
				searchStarter.startSearchForArtistOrTrack(artist, title);
			}
		}

		public void SearchMoreMusicForArtist(RTListServerItem itm)
		{
			global::Search.IGUISearchStarter searchStarter = IxroVex.Search.GUISearchStarter.Instance;
		    if (searchStarter != null)
		    {
                // A null server item or an empty artist name starts no search.
                if(!string.IsNullOrEmpty(itm?.ArtistName))
				  searchStarter.startSearchForArtistOrTrack(itm.ArtistName, null);
            }
		}

		public void AddArtistsToWishList(params string[] artistNames)
		{
			// Blank or whitespace names are dropped before wishes are built. Every wish gets the
			// same fixed uid string, and nothing happens when no wish handler is set.
			var artistWishNames = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(artistNames, a => { return !string.IsNullOrWhiteSpace(a); }).Select<string, Wishlist.BaseWish>(a => new Wishlist.ArtistWish("UNDEFINED_WISH_UID", a)));
			Wishlist.BaseWish.wishOperationHandler?.Invoke(artistWishNames, Wishlist.WishOperation.Add);
		}

		public void AddArtistsToWishList(System.Collections.Generic.List<RTListServerItem> itmList)
		{
			// Takes the artist name of each server item and passes them as one batch to the
			// name-based overload.
			AddArtistsToWishList((from i in itmList select i.ArtistName).ToArray());
		}

		public void SearchOnWikipediaForArtist(RTListServerItem itm)
		{
			IxroVex.Utils.BrowsingHelper.SearchOnWikipediaForArtist(itm.ArtistName);
		}

		public void SearchOnGoogleForArtist(RTListServerItem itm)
		{
			IxroVex.Utils.BrowsingHelper.SearchOnGoogleForArtist(itm.ArtistName);
		}

		private bool CanExitTormera()
		{
			// A single scheduled job hands the decision to the ScheduledTimersAllowTormeraToExit
			// callback, and without a callback exit is allowed. With no scheduled jobs exit is
			// always allowed.
			foreach(var job in this.RecordingTimerBusinessLogic.RecordingTimerDataModel.RecordingTimerList)
			{
				if (job.IsScheduled)
				{
					return this.ScheduledTimersAllowTormeraToExit != null ? this.ScheduledTimersAllowTormeraToExit() : true;
				}
			}
			return true;
		}

		#endregion UI bindings

		#region BroadcastAPI Notifications

		public void ReportBroadcastStreamConnectionSucceeded(RippingThread rt)
		{
			BelsaTra.Utils.Logger.qaBroadcastStreamLog.Debug("ReportBroadcastStreamConnectionSucceeded: streamUId=" + rt.StreamUID + ", mirrorUrl=" + rt.currentMirrorUrl);
			// Connection reports are built now, with the current mirror, ICY header and local
			// time, and queued on the notification thread instead of being sent on the caller's
			// thread.
			_broadcastNotificationThread.Notify(BroadcastStreamAPI.RippingConnectionSucceeded(rt.StreamUID, rt.currentMirrorUrl, rt.currentIcyHeader, System.DateTime.Now));
		}

		public void ReportBroadcastStreamConnectionEnded(string streamUId, string reason, string mirrorUrl)
		{
			BelsaTra.Utils.Logger.qaBroadcastStreamLog.Debug("ReportBroadcastStreamConnectionEnded: streamUId=" + streamUId + ", reason=" + reason + ", url=" + mirrorUrl);
			_broadcastNotificationThread.Notify(BroadcastStreamAPI.RippingConnectionEnded(streamUId, reason, mirrorUrl));
		}

		public void ReportBroadcastStreamConnectionFailed(string streamUId, string mirrorUrl, string httpStatus)
		{
			BelsaTra.Utils.Logger.qaBroadcastStreamLog.Debug("ReportBroadcastStreamConnectionFailed: streamUId=" + streamUId + ", httpStatus=" + httpStatus + ", mirror=" + mirrorUrl);
			_broadcastNotificationThread.Notify(BroadcastStreamAPI.RippingConnectionFailed(streamUId, mirrorUrl, httpStatus));
		}

		public void ReportBroadcastTagChanged(string streamUId, string tagstring, AutoRip.Broadcast_TrackPosition pos)
		{
			BelsaTra.Utils.Logger.qaBroadcastStreamLog.Debug("ReportBroadcastTagChanged: streamUId=" + streamUId + ", tagstring=" + tagstring + ", charSeq=" + pos.characteristicSequence);
			_broadcastNotificationThread.Notify(BroadcastStreamAPI.ShoutcastTagChanged(streamUId, tagstring, pos));
		}

		public void ReportBroadcastTrackCutBegin_Error(AutoRip.TrackCutBeginResult result, jData.events.TrackBeginBase ev)
		{
			// The song id is recorded as reported, so logUnreportedBroadcastStreamEvents no longer
			// lists it. The error report carries no position and a threshold level of 0.
			reportedTrackBegins.Add(ev.songID);

			BelsaTra.Utils.Logger.qaBroadcastStreamLog.Debug(string.Format("ReportBroadcastTrackCut_BEGIN {0}: result={1}, {2}",
				(ev is jData.events.TrackBeginShoutcast ? "Shoutcast" : "Fingerprint"), result, ev.logSongAndStream()));
            _broadcastNotificationThread.Notify(BroadcastStreamAPI.TrackCutBegin(result, ev.streamUID, null, ev.songID, "silence", 0));
		}

		public void ReportBroadcastTrackCutBegin(AutoRip.TrackCutBeginResult result, CutTrackInfo trackInfo, AutoRip.Broadcast_TrackPosition pos, int silenceQualityThresholdLevel)
		{
			// Recorded as reported before sending. The report always uses the "silence" method
			// name with the given threshold level.
			reportedTrackBegins.Add(trackInfo.Data.songId);

			BelsaTra.Utils.Logger.qaBroadcastStreamLog.Debug(string.Format("ReportBroadcastTrackCut_BEGIN {0}: result={1}, {2}, trackPos={3}, silenceQualityThresholdLevel={4}",
				trackInfo.isShoutcast ? "Shoutcast" : "Fingerprint", result, trackInfo.Data.logSongAndStream(), pos == null ? "null" : pos.toLog(), silenceQualityThresholdLevel));
			_broadcastNotificationThread.Notify(BroadcastStreamAPI.TrackCutBegin(result, trackInfo.Data.streamUId, pos, trackInfo.Data.songId, "silence", silenceQualityThresholdLevel));
            // A begin without a position is also reported to the media item helper as a failure,
            // using the cut result's name as the reason.
            if (pos == null)
            {
                reportMediaLoadItem_CutEndFailed(trackInfo.Data.streamUId, trackInfo.Data.songId, trackInfo.Data.medialoadItemId, trackInfo.Data.medialoadItemWishlistUid, result.ToString());
            }
		}

		public void ReportBroadcastTrackCutEnd(AutoRip.TrackCutEndResult result, CutTrackInfo trackInfo, AutoRip.Broadcast_TrackPosition pos, int silenceQualityThresholdLevel)
		{
			reportedTrackEnds.Add(trackInfo.Data.songId);

			// A missing position counts as failure. The log reads FAILURE or SUCCESS, and a
			// failure is also reported for the media-load item.
			bool failure = pos == null;
			BelsaTra.Utils.Logger.qaBroadcastStreamLog.Debug(string.Format("ReportBroadcastTrackCut_END {0} {1}: result={2}, {3}, trackPos={4}, silenceQualityThresholdLevel={5}",
				trackInfo.isShoutcast ? "Shoutcast" : "Fingerprint", failure ? "FAILURE" : "SUCCESS", result, trackInfo.Data.logSongAndStream(), pos?.toLog(), silenceQualityThresholdLevel));
			_broadcastNotificationThread.Notify(BroadcastStreamAPI.TrackCutEnd(result, trackInfo.Data.streamUId, pos, trackInfo.Data.songId, "silence", silenceQualityThresholdLevel));
			if (failure)
			{
				reportMediaLoadItem_CutEndFailed(trackInfo.Data.streamUId, trackInfo.Data.songId, trackInfo.Data.medialoadItemId, trackInfo.Data.medialoadItemWishlistUid, result.ToString());
			}
		}

		public void ReportBroadcastTrackCutEndFailure(AutoRip.TrackCutEndResult result, jData.events.TrackBase ev)
		{
			reportedTrackEnds.Add(ev.songID);

			// A clienterror result is sent and logged as positionfailed. Every other result passes
			// through unchanged.
			if (result == AutoRip.TrackCutEndResult.clienterror)
				result = AutoRip.TrackCutEndResult.positionfailed;

			BelsaTra.Utils.Logger.qaBroadcastStreamLog.Debug(string.Format("ReportBroadcastTrackCut_END {0} FAILURE: result={1}, {2}",
				(ev is jData.events.TrackEndShoutcast ? "Shoutcast" : "Fingerprint"), result, ev.logSongAndStream()));

			_broadcastNotificationThread.Notify(BroadcastStreamAPI.TrackCutEnd(result, ev.streamUID, null, ev.songID, "silence", 0));
		}

		public void ReportBroadcastTCRFailed(AutoRip.TrackCutRealignmentResult result, jData.events.TrackBaseRealignment ev)
		{
			// Realignment failures without track info are recorded as reported and sent with only
			// the stream and song ids.
			reportedTCRs.Add(ev.songID);

			BelsaTra.Utils.Logger.qaBroadcastStreamLog.Debug(string.Format("ReportBroadcast_TCR {0} FAILURE: result={1}, {2}",
				(ev is jData.events.TrackShoutcastRealignment ? "Shoutcast" : "Fingerprint"), result, ev.logSongAndStream()));
			_broadcastNotificationThread.Notify(BroadcastStreamAPI.TrackCutRealignment(result, ev.streamUID, ev.songID));
		}
		
		public void ReportBroadcast_TCR(AutoRip.TrackCutRealignmentResult result, bool success, CutTrackInfo trackInfo)
		{
			// Recorded as reported and sent whether it succeeded or not. Only an unsuccessful
			// realignment is also reported for the media-load item.
			reportedTCRs.Add(trackInfo.Data.songId);

			BelsaTra.Utils.Logger.qaBroadcastStreamLog.Debug(string.Format("ReportBroadcast_TCR {0} {1}: result={2}, {3}",
				trackInfo.isShoutcast ? "Shoutcast" : "Fingerprint", success ? "SUCCESS" : "FAILURE", result, trackInfo.Data.logSongAndStream()));
			_broadcastNotificationThread.Notify(BroadcastStreamAPI.TrackCutRealignment(result, trackInfo.Data.streamUId, trackInfo.Data.songId));
			if (!success)
			{
				reportMediaLoadItem_CutEndFailed(trackInfo.Data.streamUId, trackInfo.Data.songId, trackInfo.Data.medialoadItemId, trackInfo.Data.medialoadItemWishlistUid, result.ToString());
			}
		}

		#endregion

		#region History View

		public void RebuildHistoryList(bool showOnlyLocalList)
		{
			// Builds the display list for LastSingleViewUID with the requested local-only setting
			// and loads it as a non-refresh.
			this._rtDataModel.LoadHistorySingleView(this.SongHistory.GetDisplayList(showOnlyLocalList, this.LastSingleViewUID), false);
		}

		protected void AddNonProcessedTrackToHistory(HistoryTrack historyItem)
		{
			// The state-change callback is attached before the track enters history, so
			// post-processing changes to it can update the history view.
			historyItem.Action_NotifyHistoryItemPPQ_StateChanged = NotifyHistoryItemPPQ_StateChanged;
			SongHistory.AddToLocalHistoryist(historyItem);
			this.UpdateHistorySongList(historyItem.StreamUID);
		}

		public System.Collections.Generic.List<HistoryTrack> GetSongHistoryForStreamIdForContextMenu(string streamId)
		{
			// The local list is copied and then reversed, so the shared history is not changed.
			var tracks = new System.Collections.Generic.List<HistoryTrack>(this.SongHistory.getLocalList(streamId, false));
			tracks.Reverse();
			System.Collections.Generic.List<HistoryTrack> ret = new System.Collections.Generic.List<HistoryTrack>();
			if (tracks != null)
			{
				foreach (var t in tracks)
				{
					// A track qualifies when it is completed, or when it was only played and has a
					// realignment. The list stops growing at MAX_SONGS_IN_HISTORY_FOR_CONTEXTMENU.
					if ((t.PlayOnly && t.HasRealignment) || t.IsCompleted)
					{
						ret.Add(t);
						if (ret.Count >= IxroVex.AutoRipContext.SongHistoryHelper.MAX_SONGS_IN_HISTORY_FOR_CONTEXTMENU)
						{
							break;
						}
					}
				}
			}
			return ret;
		}

		private void NotifyHistoryItemPPQ_StateChanged(HistoryTrack h)
		{   
			// Post-processing state changes are only passed to the song history while a single
			// station is visible.
			if (this._rtDataModel.RipDataContext.IsSingleStationViewVisible && this._rtDataModel.RipDataContext.CurrentSingleStation != null)
			{ 
				this.SongHistory.HistoryItem_FromPPQStateChanged(h);
			}
		}

		private void onPPQHistoryItemRealigned(string streamUID)
		{
			UIDispatcher.BeginInvoke(() =>
			{
				// Queued on the UI dispatcher so the history view refresh runs there.
				this.UpdateHistorySongList(streamUID);
			});
		}
		#endregion history 
		
		public void PauseResource(string resourceName)
		{
			// The revision helper reports whether the resource's pause state actually changed, and
			// the server is only told in that case. ResumeResource follows the same rule.
			if (this._serverRequestResurceRevisionHelper.PauseResource(resourceName))
			{				 
				BroadcastAPI.PauseResouce(resourceName).Request();
			}
		}

		public void ResumeResource(string resourceName)
		{
			if (this._serverRequestResurceRevisionHelper.ResumeResource(resourceName))
			{				 
				 BroadcastAPI.ResumeResouce(resourceName).Request();
			}
		}

		#region ItemDisplaySetterInterface
		public void setItemDisplay(object o)
		{
			// Hands the object to the data context, which decides what to display.
			this._rtDataModel.RipDataContext.SetDisplayItem(o);
		}
		public void setItemPlay(object o)
		{ }
		#endregion  ItemDisplaySetterInterface 

		public void Close_RecordingHintDialog()
		{
			this._rtDataModel.RipDataContext.IsRecordingHintDlgCloseByUserAction = true;
		}

		public void setExternalServerItems(System.Collections.Generic.List<RTListServerItem> externalServerItems)
		{
			this._rtDataModel.ExternalServerItems = externalServerItems;
		}

		#region Navigation from dashboard to station player

		public LivingItemDisplayData navigateToSingleStation_and_StartPlaying(
			RTListServerItem serverItem, GlobalPlayer.PlayList playList)
		{
			// Converts the server item to its display item and lets the shared player logic move
			// forward in the given playlist, returning the display data it picks.
			return ItemDisplayAndPlayerBusinessLogic.Instance.ForwardBtn_For_RadioList(playList, serverItem.getDisplayItem() as LivingItemDisplayData);
		}
		#endregion Navigation from dashboard to station player

		#region OT:36185
		
		private bool ShowOnlyStreamsWithGreenArrowForWishHunting()
		{
			// True only outside trunk builds and while the debug setting for unfiltered wishlist
			// state is off. Only then are wish-hunting streams without a valid track left out of
			// the server update.
			return !BelsaTra.Utils.GenUtils.IsTrunk && !ManagedConfig.CommonConfig.Instance.DebugShowUnfilteredWishlistState;
		}

		#endregion
		
		#region post processing

		private void sendItemToPPQ(RippedFileData rippedFileData,  HistoryTrack histItem)
		{
			ManagedSolneTortate ais = new ManagedSolneTortate();
			// Files without a media-load id get a new state object. A media-load id with no
			// current item means the item is gone, and the file is not sent.
			if (! string.IsNullOrEmpty(rippedFileData.medialoadItemId))
			{
				ais = MedialoadItemsManager.Instance.getMedialoadItem(rippedFileData.medialoadItemId, false);
				if (ais == null)
				{
					BelsaTra.Utils.Logger.qaRadioLog.Debug("ABORT sending file [" + rippedFileData.rippedFilePath + "], it is an aborted mediaload item");
					return;
				}
			}
			
			BelsaTra.Utils.Logger.qaRadioLog.Debug(string.Format(
				"Send ripped file [{0}] , fileExist={1}, sec [{2}] to ppq",
				rippedFileData.rippedFilePath, System.IO.File.Exists(rippedFileData.rippedFilePath),
				rippedFileData.songLengthInSeconds));
			var song = new SolneTor.TormeraItemData(rippedFileData);

			// Only downloads started from the history list store the post-processing state on
			// their history track.
			if (rippedFileData.isDownloadingFromHistoryList)
			{
				histItem.SolneTortate = ais; 					// remember item state, user might change selected song item
			}
			postProcessing.AddRippedFile(song, ais);			
		}
		#endregion public api

		#region ICODisturber

		public void onCOInitiated(CriticalOperationType coType)
		{
			// A critical operation sets the flag and stops all ripping. onCOFinalized only clears
			// the flag and does not restart anything.
			CriticalOperationState = true;
			this.StopAllRipping();
		}

		public void onCOFinalized(CriticalOperationType coType)
		{
			CriticalOperationState = false;
		}

		public bool isDisturbing(CriticalOperationType coType)
		{
			// The operation is disturbed while timer jobs are due soon or any ripping server is
			// running.
			return this.RecordingTimerBusinessLogic.HasJobsWithinNextTime() || this.RipManager.RunningServers > 0;
		}

		public bool CriticalOperationState { get; private set; }

		private void logUnreportedEvents(string evType, System.Collections.Generic.List<string> events)
		{
			// An empty list writes nothing. Otherwise one line gives the count and the song ids.
			if (events.Count > 0)
				BelsaTra.Utils.Logger.qaRadioLog.Debug(
					string.Format("{0} unreported {1} events: {2}",
					events.Count, evType, string.Join(", ", events)));
		}

		public void logUnreportedBroadcastStreamEvents()
		{
			// Except removes the reported ids and also collapses duplicates, so a song id received
			// twice but never reported appears once.
			logUnreportedEvents("TrackBegin", RipManager.receivedTrackBeginEvents.Except(reportedTrackBegins).ToList());
			logUnreportedEvents("TrackEnd", RipManager.receivedTrackEndEvents.Except(reportedTrackEnds).ToList());
			logUnreportedEvents("TCR", RipManager.receivedTCREvents.Except(reportedTCRs).ToList());
		}

		#endregion
	}
}
