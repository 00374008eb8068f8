namespace ManagedInterfaces
{
    /// <summary>
    /// A part of the program (player, recording) that a critical operation such as shutdown
    /// would disturb. The critical-operation mediator asks it, tells it when the operation starts
    /// (it stops what it does) and when it is over.
    /// </summary>
    public interface ICODisturberManaged
    {
        /// <summary>
        /// Whether the operation would interrupt something running now.
        /// </summary>
        bool isDisturbing(CriticalOperationType coType);

        void onCOInitiated(CriticalOperationType coType);

        void onCOFinalized(CriticalOperationType coType);
    }
}
