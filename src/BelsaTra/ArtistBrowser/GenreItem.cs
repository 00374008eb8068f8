namespace BelsaTra.ArtistBrowser
{
	/// <summary>
	/// A genre of the catalogue as the genre menus show it. A super genre stands for the whole
	/// group of its major genre (MajorGenre is then its own name).
	/// </summary>
	public class GenreItem
	{
		public GenreItem(string genreDisplayName, string genreUid)
			: this(genreDisplayName, genreUid, genreDisplayName, false, null)
		{
		}

		public GenreItem(string genreDisplayName, string genreUid, string majorGenre, bool isSuperGenre, string imageUrl)
		{
			GenreDisplayName = genreDisplayName ?? string.Empty;
			GenreUID = genreUid;
			MajorGenre = string.IsNullOrEmpty(majorGenre) ? GenreDisplayName : majorGenre;
			IsSuperGenre = isSuperGenre;
			GenreDisplayImageUrl = imageUrl;
		}

		public GenreItem(jData.media.Genre serverData)
			: this(serverData.genre, serverData.genreUID, serverData.superGenre, serverData.isSuperGenre, absoluteServerUrl(serverData.coverUrl))
		{
		}

		/// <summary>
		/// The server gives pictures as paths on the server; they are made full addresses (a path
		/// stays as it is while no server is known).
		/// </summary>
		private static string absoluteServerUrl(string url)
		{
			System.Uri absolute;
			if (string.IsNullOrEmpty(url) || System.Uri.TryCreate(url, System.UriKind.Absolute, out absolute))
				return url;
			try
			{
				var builder = IxroVex.TormeraServerAPI.TormeraServerBaseAPI.CreateHttpBuilder();
				builder.Path = url.TrimStart('/');
				return builder.Uri.AbsoluteUri;
			}
			catch (System.Exception)
			{
				return url;
			}
		}

		public string GenreDisplayName { get; private set; }
		public string GenreUID { get; private set; }
		public string MajorGenre { get; private set; }
		public bool IsSuperGenre { get; private set; }
		public string GenreDisplayImageUrl { get; private set; }

		public override string ToString()
		{
			return GenreDisplayName;
		}
	}
}
