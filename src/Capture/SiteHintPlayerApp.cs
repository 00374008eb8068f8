/*
 * Describes, in abstract form, a player application that a site may need: identity, capability
 * flags, an instance limit, and launch and window operations; subclasses decide IsInstalled.
 */
namespace Capture
{
    #region SiteHintPlayerApp

    public abstract class SiteHintPlayerApp
    {
        public string Id { get; set; }
        public string Name { get; set; }


        public abstract bool IsInstalled { get; }
        public bool IsProtected { get; set; }
        public bool IsTagPollingSupported { get; set; }

        /// <summary>
        /// The tagging audio session uses this as the upper bound for the next player instance
        /// number.
        /// </summary>
        public uint MaxAllowedInstances { get; set; }

        public abstract bool Launch();
        public abstract bool IsRunning();
        public abstract bool Kill();
        public abstract bool Close();
        public abstract bool BringToTop();
    }

    #endregion
}
