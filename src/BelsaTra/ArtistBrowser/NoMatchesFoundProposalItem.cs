/*
 * Placeholder proposal telling the user that nothing matched the search text; it has no concept
 * and no left indentation.
 */
using BelsaTra.Utils;

namespace BelsaTra.ArtistBrowser
{
	public class NoMatchesFoundProposalItem : SearchProposalItem
	{
		public NoMatchesFoundProposalItem(string searchText) : base(ProposalType.NoMatchesFound)
		{
			this.SearchProposal_DisplayText = string.Format(GUIUtils.GetStringResource("SearchProposals_NoMatchesFound"), searchText);
			this.UseLeftIndentation = false;
		}

		protected override IxroVex.TormeraConcept createTormeraConcept()
		{
			return null;
		}

		protected override bool hasSameProposalData(SearchProposalItem other)
		{
			// Always false, so this entry never counts as a duplicate of another one.
			return false;
		}
	}
}
