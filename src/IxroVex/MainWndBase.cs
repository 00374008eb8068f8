using System.Collections.Generic;
using System;
using ManagedInterfaces;
using System.Windows;
using BelsaTra.Utils;
using System.Windows.Controls;
using Dialog_API;
using BelsaTra.BaseServicesNet;

using BelsaTra.RSControls;

namespace IxroVex
{
    public abstract class MainWndBase : WPFWindow
    {
        /// <summary>
        /// Static, so handlers stay registered across windows until they are removed explicitly.
        /// </summary>
        public static event Action SkinChangedEvent = null;
        protected static void OnSkinChanged()
        {
            if (SkinChangedEvent != null)
            {
                SkinChangedEvent();
            }
        }

        protected TormeraKernelBase tormeraKernel;

        /// <summary>
        /// Tells whether the app is displayed for the first time. Used in <seealso cref="TormeraKernelBase.CorrectlyPositionMainWindow"/>.
        /// </summary>
        /// <remarks>
        /// This flag can also be changed when an invalid window zoom factor was set (<seealso cref="MainWndBase.InitializeSizes"/>)
        /// </remarks>
        private static bool firstGUIActivation = true;

        /// <summary>
        /// Activates the MainWindow of the app and applies the specified initial behaviours: <see cref="firstGUIActivation"/>
        /// </summary>
        public void activateMainWnd()
        {
            if (firstGUIActivation)
            {
                if (tormeraKernel.isWindowsStartup)
                    tormeraKernel.CorrectlyPositionMainWindow(); 
            }
            firstGUIActivation = false;

            this.ShowInTaskbar = true;
            this.Activate();
        }

        public abstract void ApplyNullChrome();

        public abstract void ApplyChrome();
        
        public abstract void StartThreadMonitor();

        public abstract void StopThreadMonitor();

        public abstract void afterGuiIsDisplayed();
        
        public abstract void relayout();
        
        public abstract void AddDataModel(object dataModel);

        public abstract void AddBusinessLogic(object bussinessLogic);

        public abstract void MinimizeOrRestoreMainWndAsync(bool bMinimize);

        public abstract void MoveMainWndToBottomRightAsync();

        public abstract bool switchTab(ETabButtonsSelection newTab, bool requestedFromBusinessLogic, bool sendStatistics, bool forceAllowTabSwitch, bool useDispatcher);

        public abstract void PauseRotatingBackgrounds();

        public abstract void UnPauseRotatingBackgrounds();

        #region Mainwindow zooming

        public abstract void InitializeSizes(int registryZoom);

        public abstract void ZoomHasChangeInOptions(int newPercent);

        #endregion

        #region Window state

        public abstract void initWindowState(AppWindowState windowState);

        #endregion

        #region tabbing and showing dialogs

        public abstract void updateBuyNowButtonState();

        public abstract void updateDemoLinkState_OnLicenseChanged();

        #endregion

        public abstract void OnMainWndLoaded();

        #region multi tab buttons

        public abstract void reinitTabButtons(TabButtonSelectionModel tabSelectionModel);

        #endregion

        public abstract void RepositionMainWindow(Rect? rRegistry, bool wantFullScreen);

        public abstract void stopBeforeClosing();

        public abstract void LoadWpfSkin();

        #region tabs

        /// <summary>
        /// The default tab is Broadcasts.
        /// </summary>
        protected ETabButtonsSelection activeTab = ETabButtonsSelection.Broadcasts;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tabSelection"></param>
        /// <param name="forceAllowTabSwitch"></param>
        /// <returns>true if tab was selected; false if tab selection was prevented</returns>
        public abstract bool SelectTab(ETabButtonsSelection tabSelection, bool forceAllowTabSwitch);

        #endregion

         /// <summary>
        /// The MainWindow zoom factor items (factor items are sorted ascending)
        /// </summary>
        public abstract List<ZoomFactorStrings> getZoomFactorList();

        public abstract void showStationsRestrictionsDialog();

        public abstract void showFilterSettingsAdvancedDialog();
    }
}
