using System.Collections.Generic;

namespace SearchMusic
{
    /// <summary>
    /// The three lists of the artist and chart tabs: top artists, own artists and top charts.
    /// The shared instance (withDataSetter) holds the full lists, the per-screen instances hold
    /// the shortened simple-view lists; setting a list raises its change notice either way, and a
    /// null list is stored as an empty one.
    /// </summary>
    public class ArtistAndChartCollections : ManagedInterfaces.BindableObject
    {
        public ArtistAndChartCollections(bool withDataSetter)
        {
        }

        private List<SearchArtistGUIData> topArtists = new List<SearchArtistGUIData>();
        public List<SearchArtistGUIData> Top_Artists
        {
            get { return topArtists; }
            set { SetAndNotify(ref topArtists, value ?? new List<SearchArtistGUIData>(), "Top_Artists"); }
        }

        private List<SearchArtistGUIData> ownArtists = new List<SearchArtistGUIData>();
        public List<SearchArtistGUIData> Own_Artists
        {
            get { return ownArtists; }
            set { SetAndNotify(ref ownArtists, value ?? new List<SearchArtistGUIData>(), "Own_Artists"); }
        }

        private List<SearchArtistGUIData> topCharts = new List<SearchArtistGUIData>();
        public List<SearchArtistGUIData> TopCharts
        {
            get { return topCharts; }
            set { SetAndNotify(ref topCharts, value ?? new List<SearchArtistGUIData>(), "TopCharts"); }
        }
    }
}
