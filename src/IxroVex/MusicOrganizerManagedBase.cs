/*
 * Abstract base for the music organizer that connects account changes, local-track queries and
 * wishlist notifications to hooks in subclasses. initFeatures must run first and startOperations
 * after it. stopOperations removes the account handler and clears the local-tracks listener.
 * Local-track events are handled on a BackgroundWorker: a LocalTracksReporter stamped with the
 * subclass time is filled by the subclass once per artist/title query, then sent with the subclass
 * device id.
 */
using ManagedInterfaces;
using System.Collections.Generic;
using IxroVex.TormeraEvents;
using jData.media;
using BelsaTra.Utils;
using log4net;
using System.Windows;
using System;
using System.ComponentModel;
using jData.broadcast.podcast;
using ManagedConfig;
using jData;
using IxroVex.Utils;

namespace IxroVex
{
	public abstract class MusicOrganizerManagedBase : IMusicOrganizerManaged, IWishlistChangedListener
	{
		private ITormeraLogin tormeraLogin;
		/// <summary>
		/// Subclasses set this before startOperations. stopOperations removes this same delegate
		/// instance, so replacing it between start and stop leaves the first one subscribed. A null
		/// value adds no handler.
		/// </summary>
		protected Action<ITormeraLoginAccount, bool> actionOnAccountChanged;

		protected MusicOrganizerManagedBase()
		{
		}

		#region MANAGED_INTERFACES IMPLEMENTATION
		/// <summary>
		/// Must run before startOperations, because that method subscribes through tormeraLogin,
		/// which is only assigned here.
		/// </summary>
		protected void initFeatures(ITormeraInterfaces tormeraInterfaces)
		{
			tormeraLogin = tormeraInterfaces.getTormeraLogin();
			// stopOperations passes null here to end these callbacks.
			TormeraEventsFacade.Instance.setGetLocalTracksEventsListener(OnGetLocalTracksEvents);
			// stopOperations does not remove this listener.
			CurrentWishlistChangesNotifier.Instance.addWishlistChangesListener(this);
		}

		/// <summary>
		/// A new BackgroundWorker per event keeps the query work off the thread that raised it.
		/// </summary>
		private void OnGetLocalTracksEvents(jData.events.GetMultipleLocalTracks evt)
		{
			var worker = new BackgroundWorker();
			worker.DoWork += HandleLocalTracksEvent;
			worker.RunWorkerAsync(evt);
		}

		/// <summary>
		/// Does nothing when the argument is not a GetMultipleLocalTracks or has no queries, so
		/// nothing is sent to the server. The time is read once, before the loop.
		/// </summary>
		public void HandleLocalTracksEvent(object sender, DoWorkEventArgs e)
		{
			jData.events.GetMultipleLocalTracks localTracksEvent = e.Argument as jData.events.GetMultipleLocalTracks;
			if(localTracksEvent != null && localTracksEvent.trackQueries.Count > 0)
			{
				LocalTracksReporter ltr = new LocalTracksReporter(getTimeInfoForLocalTrackItems());
				foreach(var trackQuery in localTracksEvent.trackQueries)
				{
					// The subclass adds its matches to the list returned by ltr.getItems for this
					// event.
					getLocalTrackItemsForArtistAndTracks(trackQuery.artist, trackQuery.title, ltr.getItems(localTracksEvent));
				}
				ltr.sendTracksDataToServer(getDeviceIdForLocalTrackItems());
			}
		}

		/// <summary>
		/// Hooks that give the report its time, its matching local files and its device id.
		/// </summary>
		protected abstract DateTime getTimeInfoForLocalTrackItems();
		protected abstract void getLocalTrackItemsForArtistAndTracks(string artist, string title, List<LocalTrackForUpload> items);
		protected abstract string getDeviceIdForLocalTrackItems();

		/// <summary>
		/// The members from here on are the IMusicOrganizerManaged surface, left entirely to
		/// subclasses.
		/// </summary>
		public abstract bool hasUnsavedTags();
		public abstract void setTab(ETabButtonsSelection tab);
		public abstract void onActiveTabStateChanged(ETabButtonsSelection tabSelection);
		public abstract ETypeOfMODraggedFiles_SecondDeviceActivated GetTypeOfDraggedFiles_SecondDeviceActivated(string[] dragFilePaths);
		public abstract void Drop_SecondDeviceActivated(string[] dragFilePaths, bool copyToSecondDevice);
		public abstract bool SecondDeviceIsEjected();
		public abstract void DropToMOTab(ETabButtonsSelection tab, string[] dragFilePaths);
		public abstract void LoadSkin();
		public abstract void setActiveDevice(char drive);
		public abstract bool scanMusicCollection(string installerMusicCollectionFolder);
		public abstract TagsMenuActionsState getTagsMenuActionsState(MoFunctionsLocation location);
		public abstract void onTagsMenuAction(TagsMenuActions action, object parameter = null);
		public abstract IEnumerable<string> getMusicCollectionGenresList();
		public abstract bool isArtistInMusicCollection(string artist);
		public abstract void selectArtistAlbumOrTrackInMusicCollection(string artist, string album, string track);
		public abstract List<string> getMusicArtists();
		public abstract List<MoArtistInfo> getMusicArtistsInfo(string filter);
		public abstract List<MaeCategoryInfo> getMaeCategoriesInfo(string filter);
		public abstract List<MoFileInfo> getTracks(string filter, bool musicTracks);
		public abstract void markTracksAvailableInMO(IEnumerable<IArtistTrackInMO> tracks);
		public abstract MoFileInfo getBestDuplicate(string artist, string title, bool isVideo);
		public abstract bool setReviewedFlag(string path, bool value);
		public abstract bool cutTrack(string path);
		public abstract bool setMovieTags(string uid, TagsViewModel tags);
		public abstract void getDuplicateFilesInfo(DuplicateFilesPathsInfo filePaths);

		#endregion


		#region INTERNAL ocation

		protected void startOperations()
		{
			tormeraLogin.TormeraAccountChanged += actionOnAccountChanged;
		}

		protected void stopOperations()
		{
			tormeraLogin.TormeraAccountChanged -= actionOnAccountChanged;
			TormeraEventsFacade.Instance.setGetLocalTracksEventsListener(null);
		}

		/// <summary>
		/// The explicit wishlist callbacks forward to the protected hooks below. The added flag
		/// tells additions apart from removals.
		/// </summary>
		void IWishlistChangedListener.onWishesAdded(IEnumerable<WishItem> addedWishes)
		{
		    onWishesAddedOrRemoved(addedWishes, added: true);
		}

		void IWishlistChangedListener.onWishesRemoved(IEnumerable<WishItem> removedWishes)
		{
			onWishesAddedOrRemoved(removedWishes, added: false);
		}

		void IWishlistChangedListener.fulfillingInProgress(bool isCurrentWishlistChanged, bool isAnyWishlistFulfilling, bool isCurrentWishlistFulfilling)
		{
			onFulfillingInProgress(isCurrentWishlistChanged, isAnyWishlistFulfilling, isCurrentWishlistFulfilling);
		}

		protected abstract void onWishesAddedOrRemoved(IEnumerable<WishItem> modifiedWishes, bool added);
		protected abstract void onFulfillingInProgress(bool isCurrentWishlistChanged, bool isAnyWishlistFulfilling, bool isCurrentWishlistFulfilling);

		#endregion
	}

}
