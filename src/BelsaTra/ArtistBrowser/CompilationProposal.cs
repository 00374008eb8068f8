/*
 * Wraps a compilation as a wishable search proposal. Three constructors take a media compilation,
 * raw values or a dialog search result, and fill the uid, title and display text. The uid then
 * drives the duplicate check and the wish item, and the proposal itself is handed to the concept.
 */
using System;
using jData.media;

namespace BelsaTra.ArtistBrowser
{
	public class CompilationProposal : WishableSearchProposalItem
	{
		public enum eSpecialItemType
		{
			none,
			special_similarTo,
			special_genre,
			special_radioHistory,

			/// <summary>
			/// Shares the value of none, so a normal album cannot be told apart from none.
			/// </summary>
			normal_album = none
		};

		/// <summary>
		/// Stays at its default, none (also normal_album), in the two constructors that take no
		/// type.
		/// </summary>
		private eSpecialItemType specialItemType;

		public eSpecialItemType getSpecialItemType()
		{
			return specialItemType;
		}

		private string title = string.Empty;
		private string uid = string.Empty;
		private string coverUrl = string.Empty;

		public CompilationProposal(Compilation compilation) : base(ProposalType.Compilation)
		{
			uid = compilation.compilationUID;
			coverUrl = compilation.coverUrl;
			title = compilation.compilation;
			this.SearchProposal_DisplayText = compilation.compilation;
		}

		public CompilationProposal(string uid, string title, string coverUrl, eSpecialItemType specialItemType) : base(ProposalType.Compilation)
		{
			this.uid = uid;
			this.coverUrl = coverUrl;
			this.title = title;
			this.SearchProposal_DisplayText = title;
			this.specialItemType = specialItemType;
		}

		public CompilationProposal(Dialog_API.MusicSearchCompilation musicSearchCompilation)
			: base(ProposalType.Compilation)
		{
			// This path sets no cover URL, so coverUrl keeps its empty-string default.
			this.uid = musicSearchCompilation.CompilationUID;
			this.title = musicSearchCompilation.CompilationName;
			this.SearchProposal_DisplayText = musicSearchCompilation.CompilationName;
		}

		protected override bool hasSameProposalData(SearchProposalItem other)
		{
			// Two proposals match when String.Compare finds their uids equal, which includes two
			// null uids.
			return String.Compare(getUid(), (other as CompilationProposal).getUid()) == 0;
		}

		public string getUid()
		{
			return uid;
		}

		protected override Wishlist.BaseWish createWishItem()
		{
			return new Wishlist.CompilationWish(getUid(), this.title);
		}

		protected override IxroVex.TormeraConcept createTormeraConcept()
		{
			return new IxroVex.TormeraConcept_Compilation(this);
		}
	}
}
