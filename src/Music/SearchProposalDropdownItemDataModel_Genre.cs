using System.Collections.Generic;

namespace Music
{
    /// <summary>
    /// A genre entry of the search dropdown. A major genre holds its genres as children; IsValid
    /// tells whether the genre can be chosen in the current tab, HasValidChildren whether any
    /// child can.
    /// </summary>
    public class SearchProposalDropdownItemDataModel_Genre : SearchProposalDropdownItemDataModel
    {
        public List<SearchProposalDropdownItemDataModel_Genre> Children { get; } = new List<SearchProposalDropdownItemDataModel_Genre>();

        private bool isValid = true;
        public bool IsValid
        {
            get { return isValid; }
            set { SetAndNotify(ref isValid, value, nameof(IsValid)); }
        }

        private bool hasValidChildren = true;
        public bool HasValidChildren
        {
            get { return hasValidChildren; }
            set { SetAndNotify(ref hasValidChildren, value, nameof(HasValidChildren)); }
        }

        public bool HasChildren
        {
            get { return Children.Count > 0; }
        }
    }
}
