namespace ManagedInterfaces
{
    /// <summary>
    /// Operations of a component that the kernel may call from any thread.
    /// </summary>
    public interface IComponentThreadSafeOperations
    {
        /// <summary>
        /// Whether the component has running jobs that closing the program would stop.
        /// </summary>
        bool hasRunningOperations();

        /// <summary>
        /// Stops the component's jobs; weak stops only what can be resumed later.
        /// </summary>
        void stopAllOperations(bool isWeakStop);
    }
}
