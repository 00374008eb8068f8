using BelsaTra.ArtistBrowser;
using SearchMusic;

namespace IxroVex
{
    /// <summary>
    /// A history entry of the charts tab: the music taste (top charts, genre, similar to, radio
    /// station) with its genre or proposal, and the recentness or time period chosen.
    /// </summary>
    public class SearchHistoryItem_TopSongs : SearchHistoryItem
    {
        public SearchHistoryItem_TopSongs(eMusicTasteOption chartsOption, GenreItem chartsGenre, SearchProposalItem proposal, RecentnessOptionMenuItem recentnessOption)
            : base(proposal, SearchTabType.Charts)
        {
            ChartsOption = chartsOption;
            ChartsGenre = chartsGenre;
            RecentnessOption = recentnessOption;
        }

        public eMusicTasteOption ChartsOption { get; private set; }
        public GenreItem ChartsGenre { get; private set; }
        public RecentnessOptionMenuItem RecentnessOption { get; private set; }

        public override string DisplayText
        {
            get
            {
                string taste;
                switch (ChartsOption)
                {
                    case eMusicTasteOption.genre:
                        taste = ChartsGenre?.GenreDisplayName ?? string.Empty;
                        break;
                    case eMusicTasteOption.similarTo:
                    case eMusicTasteOption.radioStation:
                        taste = base.DisplayText;
                        break;
                    default:
                        taste = BelsaTra.Utils.GUIUtils.GetStringResource("Search_GenreMenuItem_TopCharts");
                        break;
                }
                return RecentnessOption == null ? taste : taste + " (" + RecentnessOption.DisplayText + ")";
            }
        }

        public override bool CanApplyHistoryItem
        {
            get { return ChartsOption == eMusicTasteOption.topCharts || ChartsOption == eMusicTasteOption.genre ? true : base.CanApplyHistoryItem; }
        }

        public override bool isSameHistoryItem(SearchHistoryItem other)
        {
            var topSongs = other as SearchHistoryItem_TopSongs;
            if (topSongs == null || topSongs.ChartsOption != ChartsOption)
                return false;
            bool sameRecentness = RecentnessOption == null ? topSongs.RecentnessOption == null : RecentnessOption.isSameOption(topSongs.RecentnessOption);
            if (!sameRecentness)
                return false;
            switch (ChartsOption)
            {
                case eMusicTasteOption.topCharts:
                    return true;
                case eMusicTasteOption.genre:
                    return ChartsGenre?.GenreUID == topSongs.ChartsGenre?.GenreUID;
                default:
                    return base.isSameHistoryItem(other);
            }
        }
    }
}
