namespace TVPrograms
{
    using System.Collections.Generic;
    using IxroVex;

    /// <summary>
    /// State of the TV guide view: programme list or programme details, the left filter, the
    /// selected programme and the favourite button.
    /// </summary>
    public class TVProgramsDataModel : BroadcastViewDataModel
    {
        public enum FavoritesButtonStateType
        {
            /// <summary>
            /// The toggle button is down: the programme is (to be) a favourite.
            /// </summary>
            Favor,
            Unfavor,
            Disabled,
        }

        private bool isProgramDetailsView;
        private bool isTwoColumnsViewOn;
        private string programDetailsView_Headline = string.Empty;
        private bool programDetailsView_IsFavorite;
        private LeftViewFilterType currentLeftViewFilter = LeftViewFilterType.Channels;
        private List<TVProgramsLeftViewItem> leftViewItems = new List<TVProgramsLeftViewItem>();
        private ItemsOrderType currentItemOrderType = ItemsOrderType.ranking;
        private object selectedTVItem;
        private FavoritesButtonStateType favoritesButtonState = FavoritesButtonStateType.Disabled;

        public TVProgramsDataModel()
        {
            IsLeftViewSelectionChangeHandlingAllowed = true;
        }

        /// <summary>
        /// Details of one programme (with its episodes) instead of the programme list.
        /// </summary>
        public bool IsProgramDetailsView
        {
            get { return isProgramDetailsView; }
            set
            {
                if (SetAndNotify(ref isProgramDetailsView, value, nameof(IsProgramDetailsView)))
                    updateFavoritesButtonState();
            }
        }

        public bool IsTwoColumnsViewOn
        {
            get { return isTwoColumnsViewOn; }
            set { SetAndNotify(ref isTwoColumnsViewOn, value, nameof(IsTwoColumnsViewOn)); }
        }

        public string ProgramDetailsView_Headline
        {
            get { return programDetailsView_Headline; }
            set { SetAndNotify(ref programDetailsView_Headline, value, nameof(ProgramDetailsView_Headline)); }
        }

        public bool ProgramDetailsView_IsFavorite
        {
            get { return programDetailsView_IsFavorite; }
            set
            {
                if (SetAndNotify(ref programDetailsView_IsFavorite, value, nameof(ProgramDetailsView_IsFavorite)))
                    updateFavoritesButtonState();
            }
        }

        public int ProgramDetailsView_ItemId { get; set; }

        public LeftViewFilterType CurrentLeftViewFilter
        {
            get { return currentLeftViewFilter; }
            set { SetAndNotify(ref currentLeftViewFilter, value, nameof(CurrentLeftViewFilter)); }
        }

        public List<TVProgramsLeftViewItem> LeftViewItems
        {
            get { return leftViewItems; }
            set { SetAndNotify(ref leftViewItems, value, nameof(LeftViewItems)); }
        }

        /// <summary>
        /// Off while the left side is rebuilt from a server answer, so the new selection is not
        /// taken for a user's choice.
        /// </summary>
        public bool IsLeftViewSelectionChangeHandlingAllowed { get; set; }

        public ItemsOrderType CurrentItemOrderType
        {
            get { return currentItemOrderType; }
            set { SetAndNotify(ref currentItemOrderType, value, nameof(CurrentItemOrderType)); }
        }

        /// <summary>
        /// The selected row of the list; null when none.
        /// </summary>
        public object SelectedTVItem
        {
            get { return selectedTVItem; }
            set
            {
                if (SetAndNotify(ref selectedTVItem, value, nameof(SelectedTVItem)))
                    updateFavoritesButtonState();
            }
        }

        /// <summary>
        /// The programme the user selected last; kept selected when the list is reloaded.
        /// </summary>
        public TVProgramItem LastProgramSelectedByUser { get; set; }

        /// <summary>
        /// The view sets it when the user clicks the button; it follows the selection otherwise.
        /// </summary>
        public FavoritesButtonStateType FavoritesButtonState
        {
            get { return favoritesButtonState; }
            set { SetAndNotify(ref favoritesButtonState, value, nameof(FavoritesButtonState)); }
        }

        /// <summary>
        /// The button shows the favourite state of the selection; clicking toggles it and
        /// applyFavoriteButtonState sends the change. Episodes in the list cannot be favoured.
        /// </summary>
        private void updateFavoritesButtonState()
        {
            if (IsProgramDetailsView)
            {
                FavoritesButtonState = ProgramDetailsView_IsFavorite ? FavoritesButtonStateType.Favor : FavoritesButtonStateType.Unfavor;
                return;
            }
            var item = SelectedTVItem as TVProgramItem;
            if (item == null || item.IsSingleEpisode)
                FavoritesButtonState = FavoritesButtonStateType.Disabled;
            else
                FavoritesButtonState = item.IsFavorite ? FavoritesButtonStateType.Favor : FavoritesButtonStateType.Unfavor;
        }
    }
}
