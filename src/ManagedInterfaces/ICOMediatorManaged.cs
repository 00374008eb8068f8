namespace ManagedInterfaces
{
    /// <summary>
    /// Runs a critical operation (shutdown, standby ...) against the registered disturbers: asks
    /// them whether they would be disturbed, tells them when the operation starts and ends.
    /// </summary>
    public interface ICOMediatorManaged
    {
        /// <summary>
        /// Whether any registered disturber reports that the operation would disturb it.
        /// </summary>
        bool isAnyDisturber(CriticalOperationType coType);

        /// <summary>
        /// Tells every registered disturber that the operation starts.
        /// </summary>
        void initiateCO(CriticalOperationType coType);

        /// <summary>
        /// Tells every registered disturber that the operation is over.
        /// </summary>
        void finalizeCO(CriticalOperationType coType);
    }
}
