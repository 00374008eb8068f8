using BelsaTra.Utils;

namespace BelsaTra.ArtistBrowser
{
	/// <summary>
	/// The "Top Charts" entry of the Music search box: shows the current charts. All such entries
	/// are equal.
	/// </summary>
	public class SpecialProposal_TopCharts : SearchProposalItem
	{
		public SpecialProposal_TopCharts() : base(ProposalType.Special)
		{
			SearchProposal_DisplayText = GUIUtils.GetStringResource("Search_GenreMenuItem_TopCharts");
			UseLeftIndentation = false;
		}

		protected override IxroVex.TormeraConcept createTormeraConcept()
		{
			return null;
		}

		protected override bool hasSameProposalData(SearchProposalItem other)
		{
			return other is SpecialProposal_TopCharts;
		}
	}
}
