using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// How many stations mass recording may run at once. 0 means no limit (the user's
    /// "AutoRipNoLimitServers" setting).
    /// </summary>
    public class RippingLimitDataModel : BindableObject
    {
        private int maxParallelStations;
        private int runningStations;

        public int MaxParallelStations
        {
            get { return maxParallelStations; }
            set { SetAndNotify(ref maxParallelStations, value, "MaxParallelStations", "IsLimitReached"); }
        }

        public int RunningStations
        {
            get { return runningStations; }
            set { SetAndNotify(ref runningStations, value, "RunningStations", "IsLimitReached"); }
        }

        public bool IsLimited
        {
            get { return MaxParallelStations > 0; }
        }

        public bool IsLimitReached
        {
            get { return IsLimited && RunningStations >= MaxParallelStations; }
        }
    }
}
