/*
 * Data model for the dashboard view, which can show either the dashboard or a plain item list. The
 * mode flag switches the tile panel between two layouts: centred uniform wrapping in dashboard
 * mode, and left-aligned tiles-and-lines otherwise. Outside dashboard mode, item sizes are also
 * not recomputed on resize. The model watches its own SearchText, so the proposals web control is
 * visible only while the search is blank. getAPIParams builds server request parameters from the
 * current base path, the search text and the tile counts.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using IxroVex;
using IxroVex.TormeraServerAPI;
using Dialog_API;
using jData.broadcast;
using BelsaTra.Utils;

namespace Dashboard
{
    public class DashboardDataModel : BroadcastViewDataModel
    {
        private bool isDashboardMode = true;
        private ObservableCollection<ListItemBase> items = new ObservableCollection<ListItemBase>();
        private List<object> selectedItems = new List<object>();
        private DashboardTilesInfo tilesInfo = new DashboardTilesInfo();

        public DashboardDataModel()
        {
            // The model subscribes to its own PropertyChanged so that any change to SearchText,
            // from whatever source, updates the proposals visibility.
            PropertyChanged += DashboardDataModel_PropertyChanged;
        }

        private void DashboardDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SearchText")
            {
                updateDashboardProposalsWebCtrlVisibility();
            }
        }

        public override void resetSearchTextTo(string newText)
        {
            // no action for dashboard
        }

        public void updateCommonViewData(ListView response)
        {
            CurrentBasePath = response.basePath;
        }

        public void enableComputeItemsSize(bool enable, string logText)
        {
            // The tile panel may not exist yet; in that case this call and
            // updatePanelLayoutParameters do nothing.
            if (CurrentTilesItemsPanel != null)
            {
                // The panel's flag has the opposite sense, so enable=true is passed as false.
                CurrentTilesItemsPanel.setDoNOTcomputeSizeOfItems(!enable, logText);
            }
        }

        public void updatePanelLayoutParameters()
        {
            if (CurrentTilesItemsPanel != null)
            {
                var horizontalAlignment = isDashboardMode ? HorizontalAlignment.Center : HorizontalAlignment.Left;
                var wrapMode = isDashboardMode ? BelsaTra.RSControls.VirtualWrapPanelWithTilesAndLines.WrapType.Uniform : BelsaTra.RSControls.VirtualWrapPanelWithTilesAndLines.WrapType.TilesAndLines;
                // Resizing recomputes item sizes only in dashboard mode.
                DisableComputeItemsSizeOnResize = !isDashboardMode;

                CurrentTilesItemsPanel.HorizontalContentAlignment = horizontalAlignment;
                CurrentTilesItemsPanel.WrapMode = wrapMode;
            }
        }

        public override bool isSearchAllowed()
        {
            return true;
        }

        public bool HasDashboard => TormeraInfo.Instance.HasDashboard;

        public bool IsDashboardMode => isDashboardMode;

        public void setDashboardMode(bool isDashboardMode)
        {
            // There is no equality check, so the layout is reapplied and IsDashboardMode is
            // notified even when the mode is unchanged.
            this.isDashboardMode = isDashboardMode;
            // The panel layout is updated before the notification, so bindings that react to
            // IsDashboardMode already see the new panel settings.
            updatePanelLayoutParameters();
            Notify("IsDashboardMode");
        }

        public ObservableCollection<ListItemBase> Items
        {
            get { return items; }
            set { SetAndNotify(ref items, value, "Items"); }
        }

        public List<object> SelectedItems => selectedItems;

        /// <summary>
        /// The initializer takes the proposals model from the DialogAPI singleton once, when this
        /// data model is constructed.
        /// </summary>
        public DashboardProposalsWebCtrlDataModel ProposalsWebCtrlDataModel { get; set; } = DialogAPI.Instance.dashboardProposalsWebCtrlDataModel;

        private void updateDashboardProposalsWebCtrlVisibility()
        {
            // Whitespace-only search text counts as blank, so the proposals stay visible for it.
            ProposalsWebCtrlDataModel.IsVisible = string.IsNullOrWhiteSpace(SearchText);
        }

        public DashboardTilesInfo TilesInfo => tilesInfo;
        
        public DashboardAPIParams getAPIParams(bool dashboard)
        {
            var apiParams = new DashboardAPIParams
            {
                basePath = CurrentBasePath,
                query = SearchText
            };
            // The item count depends on the tile information and on whether the request is for the
            // dashboard.
            apiParams.setItemsCount(TilesInfo, dashboard);
            return apiParams;
        }
    }
}
