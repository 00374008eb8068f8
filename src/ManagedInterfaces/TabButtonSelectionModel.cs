using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ManagedInterfaces
{
    /// <summary>
    /// The tab buttons of the edition in their order, and the tabs that belong to the edition
    /// without a button (hidden tabs).
    /// </summary>
    public class TabButtonSelectionModel
    {
        private readonly HashSet<ETabButtonsSelection> hiddenTabs = new HashSet<ETabButtonsSelection>();

        public ObservableCollection<TabButtonSelectionData> LstTabButtonSelectionData { get; private set; } = new ObservableCollection<TabButtonSelectionData>();

        /// <summary>
        /// Registers a tab that has no button but still belongs to the edition.
        /// </summary>
        public void addHiddenTab(ETabButtonsSelection tab)
        {
            hiddenTabs.Add(tab);
        }

        /// <summary>
        /// Whether the tab belongs to the edition: it has a button (shown or not) or was added as
        /// a hidden tab.
        /// </summary>
        public bool isValidComponent(ETabButtonsSelection tab)
        {
            return hiddenTabs.Contains(tab) || LstTabButtonSelectionData.Any(d => d.TabButtonsSelection == tab);
        }

        /// <summary>
        /// The buttons of all tabs, whether the user shows them or not.
        /// </summary>
        public IEnumerable<TabButtonSelectionData> getAllTabButtons()
        {
            return LstTabButtonSelectionData.ToList();
        }

        /// <summary>
        /// The button of the tab, or null when the tab has none.
        /// </summary>
        public TabButtonSelectionData getTabButton(ETabButtonsSelection tab)
        {
            return LstTabButtonSelectionData.FirstOrDefault(d => d.TabButtonsSelection == tab);
        }

        public void clear()
        {
            LstTabButtonSelectionData.Clear();
            hiddenTabs.Clear();
        }
    }
}
