using System.Collections.ObjectModel;
using ManagedInterfaces;

namespace IxroVex
{
    /// <summary>
    /// The open single station view: the station row, its selected tab and the lists behind the
    /// tabs (similar stations, frequently played artists, shows and podcasts, song history).
    /// </summary>
    public class RTSingleStationDataModel : BindableObject
    {
        private RTListServerItem station;
        private RadioSingleStationTab selectedTab = RadioSingleStationTab.Suggestions;
        private bool isViewVisible;
        private bool showOnlyLocalHistoryTracks;

        public RTListServerItem Station
        {
            get { return station; }
            set { SetAndNotify(ref station, value, "Station"); }
        }

        public RadioSingleStationTab SelectedTab
        {
            get { return selectedTab; }
            set { SetAndNotify(ref selectedTab, value, "SelectedTab"); }
        }

        public bool IsViewVisible
        {
            get { return isViewVisible; }
            set { SetAndNotify(ref isViewVisible, value, "IsViewVisible"); }
        }

        public bool ShowOnlyLocalHistoryTracks
        {
            get { return showOnlyLocalHistoryTracks; }
            set { SetAndNotify(ref showOnlyLocalHistoryTracks, value, "ShowOnlyLocalHistoryTracks"); }
        }

        public ObservableCollection<object> Artists { get; } = new ObservableCollection<object>();
        public ObservableCollection<object> Suggestions { get; } = new ObservableCollection<object>();
        public ObservableCollection<object> ShowsAndPodcasts { get; } = new ObservableCollection<object>();
        public ObservableCollection<object> History { get; } = new ObservableCollection<object>();

        /// <summary>
        /// Null clears the list (while a new answer loads).
        /// </summary>
        public void LoadArtists(System.Collections.Generic.List<object> data)
        {
            fill(Artists, data);
        }

        internal static void fill(ObservableCollection<object> target, System.Collections.Generic.IEnumerable<object> data)
        {
            target.Clear();
            if (data != null)
            {
                foreach (var o in data)
                {
                    target.Add(o);
                }
            }
        }
    }
}
