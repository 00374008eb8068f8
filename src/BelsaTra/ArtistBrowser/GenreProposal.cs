/*
 * Turns a genre's uid and name, and optionally its picture, into a search proposal whose display
 * text is the name. Proposals are matched by uid, and the genre concept is built from name and
 * uid.
 */
using System;
using BelsaTra.Utils;

namespace BelsaTra.ArtistBrowser
{
	public class GenreProposal : SearchProposalItem
	{
		public GenreProposal(string uid,
			string name) : base(ProposalType.Genre)
		{
			this.SearchProposal_DisplayText = name;
			this.Name = name;
			this.UId = uid;
		}

		/// <summary>
		/// A genre proposal that also carries the genre's picture (from the genre menus).
		/// </summary>
		public GenreProposal(string uid, string name, string imageUrl) : this(uid, name)
		{
			// ImageUrl stays null when the two-argument constructor is used.
			this.ImageUrl = imageUrl;
		}

		public string ImageUrl {
			get;
			private set;
		}

		protected override bool hasSameProposalData(SearchProposalItem other)
		{
			return String.Compare(this.UId, (other as GenreProposal).UId) == 0;
		}

		public string Name {
			get;
			private set;
		}

		public string UId {
			get;
			private set;
		}

		protected override IxroVex.TormeraConcept createTormeraConcept()
		{
			return new IxroVex.TormeraConcept_Genre(this.Name, this.UId);
		}
	}
}
