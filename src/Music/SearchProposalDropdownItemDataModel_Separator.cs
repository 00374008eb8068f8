namespace Music
{
    /// <summary>
    /// A separator line between groups of the search dropdown; it has no text and no command.
    /// </summary>
    public class SearchProposalDropdownItemDataModel_Separator : SearchProposalDropdownItemDataModel
    {
    }
}
