using BelsaTra.Utils;

namespace BelsaTra.ArtistBrowser
{
	/// <summary>
	/// The "My Music" entry of the Music search box: shows the own music collection. All such
	/// entries are equal.
	/// </summary>
	public class SpecialProposal_MyMusic : SearchProposalItem
	{
		public SpecialProposal_MyMusic() : base(ProposalType.Special)
		{
			SearchProposal_DisplayText = GUIUtils.GetStringResource("Search_GenreMenuItem_MyMusic");
			UseLeftIndentation = false;
		}

		protected override IxroVex.TormeraConcept createTormeraConcept()
		{
			return null;
		}

		protected override bool hasSameProposalData(SearchProposalItem other)
		{
			return other is SpecialProposal_MyMusic;
		}
	}
}
