namespace ManagedInterfaces
{
    /// <summary>
    /// Progress of a long job (encoding, subtitle sync) that the user can pause or stop.
    /// </summary>
    public interface IMoProgressItem
    {
        /// <summary>
        /// Progress 0..1.
        /// </summary>
        double Value { get; set; }

        bool IsStopped { get; }

        bool IsPaused { get; }

        /// <summary>
        /// Called by the job between steps: waits while the item is paused and throws
        /// OperationCanceledException once it is stopped.
        /// </summary>
        void CheckStopOrPaused();
    }
}
