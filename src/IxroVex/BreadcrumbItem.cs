/*
 * Wraps one breadcrumb label for display: the constructor copies the text, navigation URL and logo
 * out of the label, and OnClicked hands the item back to the callback it was given. The arrow flag
 * starts true, and the owner of the list clears it later because only the owner knows where the
 * item ends up.
 */
using jData;
using jData.broadcast;
using SolneTor;
using System;

namespace IxroVex
{
    //items of the list of breadcrumbs, used in the frontend
    public class BreadcrumbItem
    {
        private Label jLabel; //given label

        private Action<BreadcrumbItem> actionOnClicked;

        public BreadcrumbItem(Label label, Action<BreadcrumbItem> clicked)
        {
            this.actionOnClicked = clicked;
            this.jLabel = label;

            this.DisplayText = jLabel.text;
            this.NavigationUrl = jLabel.navigationURL;            
            this.Logo = new IxroVex.Utils.CachedServerImage(jLabel.logo);

            this.ShowArrowAfterBreadcrumb = true; //only the last breadcrumb should not show an arrow, but that information is not known when creating the item
        }
       
        /// <summary>
        /// the label of the breadcrumb
        /// </summary>
        public string DisplayText { get; private set; }

        public string NavigationUrl { get; private set; }
        
        public CachedImageBase Logo { get; private set; }

        public bool ShowArrowAfterBreadcrumb { get; set; }

        public void OnClicked()
        {
            // Without a callback, a click does nothing.
            if (actionOnClicked != null)
            {
                actionOnClicked(this);
            }
        }
    }
}
