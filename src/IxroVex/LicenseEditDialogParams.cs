using System;
using System.Windows;

namespace IxroVex
{
    /// <summary>
    /// Options for the license edit dialog. It is modal unless showModal is set to false.
    /// </summary>
    public class LicenseEditDialogParams
    {
        public bool showModal = true;
        public string captionOverride;
        public string contentOveride;
        public object dialogAPIPosistioningData; //This holds a DialogAPIPositioningData object that is usually saved during position&size changes
        /// <summary>
        /// An action run after the dialog closes.
        /// </summary>
        public Action actionAfterDialogClosing;
        public Window owner;
    }
}
