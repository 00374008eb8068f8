using IxroVex.Favorites;

namespace BelsaTra.ArtistBrowser
{
	/// <summary>
	/// A favourite list chosen in the Music search box: shows the favourites of that list. Two
	/// entries are equal when they name the same list.
	/// </summary>
	public class SpecialProposal_FavList : SearchProposalItem
	{
		public SpecialProposal_FavList(FavoriteListItem favList) : base(ProposalType.Special)
		{
			FavList = favList;
			SearchProposal_DisplayText = favList?.Name ?? string.Empty;
			UseLeftIndentation = false;
		}

		public FavoriteListItem FavList { get; private set; }

		public string FavListUid
		{
			get { return FavList?.Uid; }
		}

		protected override IxroVex.TormeraConcept createTormeraConcept()
		{
			return null;
		}

		protected override bool hasSameProposalData(SearchProposalItem other)
		{
			var fav = other as SpecialProposal_FavList;
			return fav != null && string.Equals(fav.FavListUid, FavListUid);
		}
	}
}
