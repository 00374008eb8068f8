/*
 * Bindable state for the options dialog: which pages are visible, the current page and its header
 * text.
 */
using ManagedInterfaces;
using System.Collections.Generic;

namespace IxroVex
{
    public class OptionsDataModel : BindableObject
    {
        #region properties

        /// <summary>
        /// Assigning a new collection raises a notification. Adding to or removing from the current
        /// List does not.
        /// </summary>
        public ICollection<EOptionsPages> VisiblePages
        {
            get { return visiblePages; }
            set { SetAndNotify(ref visiblePages, value); }
        }
        private ICollection<EOptionsPages> visiblePages = new List<EOptionsPages>();

        private EOptionsPages currentPage;
        public EOptionsPages CurrentPage
        {
            get { return currentPage; }
            set { SetAndNotify(ref currentPage, value); }
        }

        public string CurrentPageHeader
        {
            get { return currentPageHeader; }
            set { SetAndNotify(ref currentPageHeader, value); }
        }
        private string currentPageHeader = string.Empty;

        /// <summary>
        /// A plain auto-property with no change notification, so bindings do not see changes made
        /// from code.
        /// </summary>
        public double SearchPluginsMinimumStarsRating { get; set; }

        #endregion properties
    }
}
