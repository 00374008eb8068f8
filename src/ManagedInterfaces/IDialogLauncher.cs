namespace ManagedInterfaces
{
    /// <summary>
    /// Carries out the Dialog API's actions that need the main program.
    /// </summary>
    public interface IDialogLauncher
    {
        /// <summary>
        /// Starts the program, or brings its main window to the front when it runs.
        /// </summary>
        void Start_or_Show_Tormera();
    }
}
