namespace ManagedInterfaces
{
    /// <summary>
    /// The kernel as the rest of the program sees it. An abstract class: TormeraKernelBase
    /// implements the common part and the concrete kernel the rest.
    /// </summary>
    public abstract class ITormeraKernel
    {
        /// <summary>
        /// The services handed to the components (config, login, licences, post-processing).
        /// </summary>
        public abstract ITormeraInterfaces GetTormeraInterfaces();

        /// <summary>
        /// Whether the tab's component is part of this edition.
        /// </summary>
        public abstract bool isValidComponent(ETabButtonsSelection tab);

        /// <summary>
        /// The recording device was removed; recording is no longer possible.
        /// </summary>
        public abstract void onDeviceBecameUnavailable(string deviceName);

        public abstract void onDeviceBecameAvailable();

        public abstract void restartTormera();
    }
}
