using System;
using System.Linq;
using System.Threading.Tasks;
using BelsaTra.ArtistBrowser;
using IxroVex.TormeraServerAPI;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex
{
	/// <summary>
	/// Searches started from other tabs (radio context menus, wishes, Dialog API items): the artist
	/// or track is looked up among the server's proposals, the search tab is selected and the
	/// search logic runs the proposal as if the user had picked it.
	/// </summary>
	public static class TormeraSearchStarter
	{
		/// <summary>
		/// Selects the search tab and starts the search for the proposal (UI thread).
		/// </summary>
		public static void startSearch(SearchProposalItem proposal, Func<MainWndBase> mainWindow)
		{
			if (proposal == null)
				return;
			UIDispatcher.BeginInvoke(() =>
			{
				mainWindow?.Invoke()?.SelectTab(ETabButtonsSelection.BUTTON_SEARCH, true);
				Music.MusicBusinessLogic.Instance.SelectionDoneInSearchProposals(proposal, false);
			});
		}

		/// <summary>
		/// The proposal for an artist (and track): the server's track of that artist when a track
		/// is given and found, else the artist; null when the server knows neither.
		/// </summary>
		public static SearchProposalItem findProposal(string artist, string track)
		{
			string text = string.IsNullOrEmpty(track) ? artist : (string.IsNullOrEmpty(artist) ? track : artist + " " + track);
			jData.media.SearchProposalResults results = ArtistBrowserAPI.getProposalsByName(text, 10,
				SearchMusic.Proposals.Artists | SearchMusic.Proposals.Tracks | SearchMusic.Proposals.TracksForAnyArtist);
			if (results == null)
				return null;
			if (!string.IsNullOrEmpty(track))
			{
				jData.media.Track t = (results.tracks ?? Enumerable.Empty<jData.media.Track>())
					.Concat(results.tracksForAnyArtist ?? Enumerable.Empty<jData.media.Track>())
					.FirstOrDefault(x => string.Equals(x.title ?? x.track, track, StringComparison.OrdinalIgnoreCase)
						&& (string.IsNullOrEmpty(artist) || string.Equals(x.artist, artist, StringComparison.OrdinalIgnoreCase)));
				if (t != null)
					return new ArtistTrackProposal(t);
			}
			jData.media.Artist a = (results.artists ?? Enumerable.Empty<jData.media.Artist>())
				.FirstOrDefault(x => string.IsNullOrEmpty(artist) || string.Equals(x.artist, artist, StringComparison.OrdinalIgnoreCase))
				?? results.artists?.FirstOrDefault();
			return a != null ? new ArtistProposal(a) : null;
		}

		/// <summary>
		/// Makes "search this artist/track/station" available to the other tabs.
		/// </summary>
		public static void Register(Func<MainWndBase> mainWindow)
		{
			IxroVex.Search.GUISearchStarter.Register(
				(artist, track) => Task.Run(() =>
				{
					try
					{
						startSearch(findProposal(artist, track), mainWindow);
					}
					catch (Exception ex)
					{
						Logger.Instance().WriteLog(LogLevels.logERROR, "Search for '" + artist + " - " + track + "' failed: " + ex.Message);
					}
				}),
				streamItem => startSearch(new RadioStationProposal(streamItem), mainWindow));
		}
	}
}
