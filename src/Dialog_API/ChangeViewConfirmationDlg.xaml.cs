/*
 * Confirmation window shown before switching from one view to another, either to try a view or to
 * reset. The constructor only stores the reason and both views. Once the window has loaded, it
 * reads a label and a button caption for that reason from BuyNowResources and fills the label with
 * the two views' display names. The confirm button sets DialogResult to true; the other button
 * closes the window without setting it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelsaTra.Utils;
using BelsaTra.RSControls;


namespace Dialog_API
{
    /// <summary>
    /// Interaction logic for ChangeViewConfirmationDlg.xaml
    /// </summary>
    public partial class ChangeViewConfirmationDlg : WPFWindow
    {

        /// <summary>
        /// Used only to build display names through BuyNowConvert.ToString.
        /// </summary>
        private ManagedInterfaces.TormeraViewType oldView;
        private ManagedInterfaces.TormeraViewType newView;

        public enum ChangeViewReason { Try, Reset }
        /// <summary>
        /// Chooses which pair of resource keys Window_Loaded reads.
        /// </summary>
        private ChangeViewReason reason;
          
        public ChangeViewConfirmationDlg(ChangeViewReason reason, ManagedInterfaces.TormeraViewType oldView, ManagedInterfaces.TormeraViewType newView)
        {
            // Must run first so the named controls exist; their text is filled later in
            // Window_Loaded, not here.
            InitializeComponent();

            this.oldView = oldView;
            this.newView = newView;
            this.reason = reason;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Stays null if loading fails, so both texts remain empty.
            ResourceDictionary controlResources =null;
            try
            {
                controlResources =
                   Application.LoadComponent(
                      new Uri("IxroVex;component/DialogAPI/Dialogs/BuyNowResources.xaml", UriKind.Relative)) 
                      as ResourceDictionary;
            }
            catch (Exception ex)
            {
                // The failure is only logged; the dialog still opens, with a blank label and
                // button.
                Logger.Instance().DialogAPILog(LogLevels.ERROR, "Failed to load BuyNowResources.xaml! Error: " + ex.Message);
            }
           
            // Empty defaults keep the texts blank when a key is missing or the reason matches
            // neither case.
            string lbl = "";
            string btn = "";

            switch (reason)
            { 
                case ChangeViewReason.Try:
                    if (controlResources != null)
                    {
                        if (controlResources.Contains("ChangeViewConfirmation_testDrive_lbl"))
                        {
                            lbl = controlResources["ChangeViewConfirmation_testDrive_lbl"] as string;    
                        }

                        if (controlResources.Contains("ChangeViewConfirmation_testDrive_btn_confirm"))
                        {
                            btn = controlResources["ChangeViewConfirmation_testDrive_btn_confirm"] as string;
                        }
                    }
                    break;
                case ChangeViewReason.Reset:
                    if (controlResources != null)
                    {
                        if (controlResources.Contains("ChangeViewConfirmation_stopTesting_lbl"))
                        {
                            lbl = controlResources["ChangeViewConfirmation_stopTesting_lbl"] as string;
                        }
                        if (controlResources.Contains("ChangeViewConfirmation_stopTesting_btn_confirm"))
                        {
                            btn = controlResources["ChangeViewConfirmation_stopTesting_btn_confirm"] as string;
                        }
                    }
                    break;
            }

            // The label is a format string; {0} receives the old view name and {1} the new one,
            // e.g. "Tormera Light" and "Tormera Moviebox".
            tbChangeViewInfo.Text = String.Format(lbl, BuyNowConvert.ToString(oldView), BuyNowConvert.ToString(newView));
            // The button caption comes from the same resource lookup and is empty when its key is
            // missing.
            ChangeViewConfirmation_btn_confirm.Content = btn;
           }

        private void ChangeView_Click(object sender, RoutedEventArgs e)
        {
            // When the window was opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Cancel path: closes without setting DialogResult to true, so the caller does not see
            // a confirmation.
            this.Close();
        }
    }
}
