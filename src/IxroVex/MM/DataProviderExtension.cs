/*
 * Extension methods that pick track selections from a data provider's media files and report the
 * collection to the artist data provider. GetRandomTracks samples tracks so that each artist keeps
 * roughly its share of the filtered library. GetTracksSimilarToArtist collects tracks of artists
 * similar to a given one and, when there are too many, DistributeTracks splits the limit by
 * similarity, calling itself on the leftover tracks until the limit is filled.
 * UploadOwnCollectionAsync sends per-artist file counts broken down by genre.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MediaManager;
using MOP;
using NewArtistBrowser;
using BelsaTra.Utils;
using jData.media;

namespace IxroVex.MM
{
	public static class DataProviderExtension
	{
		public static List<MediaManager.Model.MediaFile> GetRandomTracks(this IDataProvider dataProvider, int limit, Predicate<MediaManager.Model.MediaFile> filter = null)
		{
			// A null filter accepts every file; only enabled-device music files with an artist
			// that are not search results count.
			var allTracks = dataProvider.MediaFiles.Where(f => f.ArtistToUse != null && f.Device.IsEnabled && f.IsSearchResult == false && f.IsMusic && filter?.Invoke(f) != false).ToList();
			var artistsSortedByTrackCount = allTracks.GroupBy(t => t.ArtistToUse).OrderByDescending(g => g.Count());
			if (allTracks.Count <= limit)
			{
				return artistsSortedByTrackCount.SelectMany(g => g).ToList();
			}

			var result = new List<MediaManager.Model.MediaFile>(limit);
			int tracksInResult = 0;
			int counted = 0;
			foreach (var artistTracks_ in artistsSortedByTrackCount)
			{
				var artistTracks = artistTracks_.ToList();
				// Seeding with the artist's track count makes the picks repeat for the same
				// library.
				var randomGenerator = new Random(artistTracks.Count);
				counted += artistTracks.Count;
				// it is like a step function
				tracksInResult = limit * counted / allTracks.Count;
				while (artistTracks.Count > 0 && result.Count < tracksInResult)
				{
					var index = randomGenerator.Next(artistTracks.Count);
					result.Add(artistTracks[index]);
					artistTracks.RemoveAt(index);
				}
			}
			return result;
		}

		public static List<MediaManager.Model.MediaFile> GetTracksSimilarToArtist(this IDataProvider dataProvider, string artist, int limit, ArtistBrowserZoomLevel similarity = ArtistBrowserZoomLevel.Middle, Predicate<MediaManager.Model.MediaFile> filter = null)
		{

			var similarArtists = new Dictionary<string, double>();
			var resultTracks = new List<MediaManager.Model.MediaFile>();

			similarArtists = MoArtistDataProvider.Instance.getSimilarArtistsListSynch(artist, similarity).ToDictionary(sa => sa.Data.ArtistName, sa => sa.NormalizedSimilarity);
			// The given artist itself gets the full similarity of 1.
			similarArtists.Add(artist, 1);
			// select tracks of similar artists
			resultTracks = dataProvider.MediaFiles.Where(f => f.Device.IsEnabled && f.IsSearchResult == false && f.IsMusic && filter?.Invoke(f) != false && similarArtists.ContainsKey(f.ArtistToUse ?? "")).ToList();

			if (resultTracks.Count <= limit)
			{
				return resultTracks;

			}

			return DistributeTracks(limit, similarArtists, resultTracks);
		}

		private static List<MediaManager.Model.MediaFile> DistributeTracks(int limit, Dictionary<string, double> similarArtists, IEnumerable<MediaManager.Model.MediaFile> artistsTracks)
		{

			var total = similarArtists.Sum(sa => sa.Value);
			// Each artist's share is rounded up; with a limit of 10 and similarities 1, 0.5 and
			// 0.5 (total 2), the shares are 5, 3 and 3, and the extra track is cut by the final
			// Take.
			var normalizedSimilarArtists = similarArtists.ToDictionary(sa => sa.Key, sa => Math.Ceiling(sa.Value * limit / total));
			var tracksGroupedByArtists = artistsTracks.GroupBy(mf => mf.ArtistToUse).OrderByDescending(g => g.Count());
			var result = new List<MediaManager.Model.MediaFile>(limit);
			var random = new Random(artistsTracks.Count());
			foreach (var group in tracksGroupedByArtists)
			{
				var tracks = group.ToList();
				RandomHelper.Shuffle(random, tracks);

				var numOfTracks = Convert.ToInt32(normalizedSimilarArtists[group.Key]);
				result.AddRange(tracks.Take(numOfTracks));
				// An artist whose tracks are all used up is removed, so the next round splits the
				// remaining places among the others only.
				if (tracks.Count <= numOfTracks)
				{
					similarArtists.Remove(group.Key);
				}
			}

			if (result.Count < limit)
			{
				// Missing places are filled by repeating the split over the tracks not yet chosen.
				return result.Concat(DistributeTracks(limit - result.Count, similarArtists, artistsTracks.Except(result).ToList())).ToList();
			}

			return result.Take(limit).ToList();
		}

		public static Task<bool> UploadOwnCollectionAsync(this IDataProvider dataProvider)
		{
			// Files without an artist are left out, and within an artist only files with a genre
			// are counted per genre.
			var files = dataProvider.GetFiles("").Where(f => !string.IsNullOrEmpty(f.ArtistToUse));
			var filesGroupedByArtist = files.GroupBy(f => f.ArtistToUse).ToList();
			var artistGenreCounts = new List<ArtistGenreCount>();
			foreach (var filesOfArtist in filesGroupedByArtist)
			{
				var artistGenreCount = new ArtistGenreCount
				{
					artist = filesOfArtist.Key,
					countFilesInOwnColl = filesOfArtist.Count(),
					genreCountList = new List<GenreCount>()
				};
				artistGenreCounts.Add(artistGenreCount);

				var filesOfArtistGroupedByGenre = filesOfArtist.Where(f => !string.IsNullOrEmpty(f.Genre)).GroupBy(f => f.Genre).ToList();
				foreach (var filesOfGenre in filesOfArtistGroupedByGenre)
				{
					artistGenreCount.genreCountList.Add(new GenreCount(filesOfGenre.Key, filesOfGenre.Count()));

				}
			}
			return MoArtistDataProvider.Instance.UseOwnCollection(artistGenreCounts, new List<string>());
		}


		/// <summary>
		/// These filters are lazy and apply only the single flag their name refers to.
		/// </summary>
		public static IEnumerable<MediaManager.Model.MediaFile> MusicFiles(this IEnumerable<MediaManager.Model.MediaFile> files)
		{
			return files.Where(f => f.IsMusic);
		}
		public static IEnumerable<MediaManager.Model.MediaFile> MaeFiles(this IEnumerable<MediaManager.Model.MediaFile> files)
		{
			return files.Where(f => f.IsMae);
		}
		public static IEnumerable<MediaManager.Model.MediaFile> EnabledFiles(this IEnumerable<MediaManager.Model.MediaFile> files)
		{
			return files.Where(f => f.Device.IsEnabled);
		}


	}
}
