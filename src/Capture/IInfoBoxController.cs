using System.Windows;

namespace Capture
{
    /// <summary>
    /// Contract for the infobox shown before capturing; the parent window has to be set before the
    /// infobox is loaded so it has an owner.
    /// </summary>
    public interface IInfoBoxController
    {
        /// <summary>
        /// Create/load and show the infobox.
        /// </summary>
        void LoadInfoBox();
        /// <summary>
        /// Origanze handling of the selected settings from the infobox.
        /// </summary>
        void ApplySelectedSettings();

        /// <summary>
        /// Check if infobox should be shown depending on current infobox mode and session method.
        /// </summary>
        /// <param name="infoBoxMode">Current infobox mode.</param>
        /// <param name="sessionType">Current session method - represents if it's stream- or filecapturing.</param>
        /// <returns>Returns true if infobox need to be shown to the user, otherwise returns false.</returns>
        bool NeedToShowInfoBox(InfoBoxMode infoBoxMode, CaptureSessionMethod sessionType);

        /// <summary>
        /// Set the window that will be parent to the infobox.
        /// </summary>
        /// <param name="window">The owner of the infobox window - that window that shows it.</param>
        void SetLinkedWindow(Window window);
    }
}
