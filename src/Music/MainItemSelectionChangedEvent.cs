/*
 * Declares the handler delegate taking a sender and MainItemSelectionChangedEventArgs.
 */
namespace Music
{
    public delegate void MainItemSelectionChangedEventHandler(object sender, MainItemSelectionChangedEventArgs e);
}
