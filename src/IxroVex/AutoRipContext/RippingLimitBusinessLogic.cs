using ManagedConfig;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Limits mass recording to a number of stations at once. Without the user's "no limit"
    /// setting the limit is DefaultMaxParallelStations; the ripper manager asks before starting
    /// another automatic station, and the query builder asks the server for no more stations.
    /// </summary>
    public class RippingLimitBusinessLogic
    {
        public const int DefaultMaxParallelStations = 8;

        private readonly IAutoRipConfig cfg;
        private readonly RipperManager ripperManager;

        public RippingLimitBusinessLogic(IAutoRipConfig cfg, RipperManager ripperManager)
        {
            this.cfg = cfg;
            this.ripperManager = ripperManager;
            LimitationDataModel_AutoRip = new RippingLimitDataModel();
            LimitationDataModel_AutoRip.MaxParallelStations = RadioConfig.Instance != null && RadioConfig.Instance.AutoRipNoLimitServers
                ? 0 : DefaultMaxParallelStations;
        }

        public RippingLimitDataModel LimitationDataModel_AutoRip { get; private set; }

        /// <summary>
        /// True while another automatic station may start.
        /// </summary>
        public bool CanStartAutomaticStation()
        {
            LimitationDataModel_AutoRip.RunningStations = ripperManager != null ? ripperManager.AutomaticRunningServers : 0;
            return !LimitationDataModel_AutoRip.IsLimitReached;
        }
    }
}
