using System;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;

namespace SearchMusic
{
    /// <summary>
    /// What the charts tab shows: the music taste (top charts, a genre, similar to an artist or
    /// track, a radio station) and the recentness or time period. The recentness menu is built once;
    /// choosing an entry calls the handler given to the constructor. Popular is selected at start.
    /// </summary>
    public class MusicTasteOptionAndRecentnessOptionDataModel : ManagedInterfaces.BindableObject
    {
        private const int YEARS_IN_MENU = 5;
        private const int DECADES_IN_MENU = 5;

        private readonly Action<RecentnessOptionMenuItem> onRecentnessOptionChosen;

        public MusicTasteOptionAndRecentnessOptionDataModel(Action<RecentnessOptionMenuItem> onRecentnessOptionChosen)
        {
            this.onRecentnessOptionChosen = onRecentnessOptionChosen;
            RecentnessMenuItems = buildRecentnessMenu(DateTime.Now.Year);
            currentRecentnessOption = RecentnessMenuItems.First(i => i.ItemType == RecentnessMenuItemType.Popular);
            currentRecentnessOption.IsSelected = true;
        }

        /// <summary>
        /// Recentness entries first, then a separator, the time header, the last years and the
        /// decades. For 2026: Hot, Popular, Evergreen, -, header, 2026..2022, 2020-2029 ... 1980-1989.
        /// </summary>
        private static List<RecentnessOptionMenuItem> buildRecentnessMenu(int currentYear)
        {
            var items = new List<RecentnessOptionMenuItem>
            {
                new RecentnessOptionMenuItem(RecentnessMenuItemType.HotTrack, GUIUtils.GetStringResource("Charts_Recentness_Hot", "Hot"), "hot", false),
                new RecentnessOptionMenuItem(RecentnessMenuItemType.Popular, GUIUtils.GetStringResource("Charts_Recentness_Popular", "Popular"), "popular", false),
                new RecentnessOptionMenuItem(RecentnessMenuItemType.Evergreen, GUIUtils.GetStringResource("Charts_Recentness_Evergreen", "Evergreen"), "evergreen", false),
                new RecentnessOptionMenuItem(RecentnessMenuItemType.Separator, string.Empty, null, false),
                new RecentnessOptionMenuItem(RecentnessMenuItemType.TimeHeader, GUIUtils.GetStringResource("Charts_Recentness_TimePeriod", "Time period"), null, false),
            };
            for (int year = currentYear; year > currentYear - YEARS_IN_MENU; year--)
            {
                items.Add(new RecentnessOptionMenuItem(RecentnessMenuItemType.TopCharts, year.ToString(), year.ToString(), true));
            }
            // The decades start with the current one, so the years before the listed ones are in a
            // decade too.
            int decade = (currentYear / 10) * 10;
            for (int i = 0; i < DECADES_IN_MENU; i++, decade -= 10)
            {
                string period = decade + "-" + (decade + 9);
                items.Add(new RecentnessOptionMenuItem(RecentnessMenuItemType.TopCharts, period, period, true));
            }
            return items;
        }

        public List<RecentnessOptionMenuItem> RecentnessMenuItems { get; private set; }

        private eMusicTasteOption musicTasteOption = eMusicTasteOption.topCharts;
        public eMusicTasteOption MusicTasteOption
        {
            get { return musicTasteOption; }
            set
            {
                if (SetAndNotify(ref musicTasteOption, value, "MusicTasteOption"))
                    Notify("MusicTasteDisplayText");
            }
        }

        private GenreItem genreItemOption;
        public GenreItem GenreItemOption
        {
            get { return genreItemOption; }
            set
            {
                if (SetAndNotify(ref genreItemOption, value, "GenreItemOption"))
                    Notify("MusicTasteDisplayText");
            }
        }

        private SearchProposalItem similarProposalItem;
        public SearchProposalItem SimilarProposalItem
        {
            get { return similarProposalItem; }
            set
            {
                if (SetAndNotify(ref similarProposalItem, value, "SimilarProposalItem"))
                    Notify("MusicTasteDisplayText");
            }
        }

        public string MusicTasteDisplayText { get { return getMusicTasteDisplayText(); } }

        /// <summary>
        /// The text the charts proposal box shows for the current taste.
        /// </summary>
        public string getMusicTasteDisplayText()
        {
            switch (MusicTasteOption)
            {
                case eMusicTasteOption.genre:
                    return GenreItemOption?.GenreDisplayName ?? string.Empty;
                case eMusicTasteOption.similarTo:
                case eMusicTasteOption.radioStation:
                    return SimilarProposalItem?.SearchProposal_DisplayText ?? string.Empty;
                case eMusicTasteOption.topCharts:
                default:
                    return GUIUtils.GetStringResource("Search_GenreMenuItem_TopCharts");
            }
        }

        private RecentnessOptionMenuItem currentRecentnessOption;
        public RecentnessOptionMenuItem getCurrentRecentnessOption()
        {
            return currentRecentnessOption;
        }

        public string CurrentRecentnessDisplayText { get { return currentRecentnessOption?.DisplayText; } }

        /// <summary>
        /// Called by the recentness menu: hands the choice to the owner, which applies it through
        /// UpdateRecentnessOption.
        /// </summary>
        public void chooseRecentnessOption(RecentnessOptionMenuItem item)
        {
            if (item != null && item.IsSelectable)
                onRecentnessOptionChosen?.Invoke(item);
        }

        /// <summary>
        /// Makes the entry of the menu that matches the given option the current one. Returns
        /// whether the current option changed; null, layout entries and unknown options change
        /// nothing.
        /// </summary>
        public bool UpdateRecentnessOption(RecentnessOptionMenuItem item)
        {
            if (item == null || !item.IsSelectable)
                return false;

            var menuItem = RecentnessMenuItems.FirstOrDefault(i => i.isSameOption(item));
            if (menuItem == null || ReferenceEquals(menuItem, currentRecentnessOption))
                return false;

            if (currentRecentnessOption != null)
                currentRecentnessOption.IsSelected = false;
            currentRecentnessOption = menuItem;
            currentRecentnessOption.IsSelected = true;
            Notify("CurrentRecentnessDisplayText");
            return true;
        }

        private DateTime? currentChartDate;
        /// <summary>
        /// Month of the newest chart loaded, shown next to the charts; null while unknown.
        /// </summary>
        public DateTime? CurrentChartDate
        {
            get { return currentChartDate; }
            private set { SetAndNotify(ref currentChartDate, value, "CurrentChartDate"); }
        }

        /// <summary>
        /// Keeps the newest date given; null (a title without a date) is ignored.
        /// </summary>
        public void UpdateCurrentChartDate(DateTime? chartDate)
        {
            if (chartDate.HasValue && (!currentChartDate.HasValue || chartDate.Value > currentChartDate.Value))
                CurrentChartDate = chartDate;
        }
    }
}
