/*
 * Keeps the description of the dialog being shown, so that action links clicked in its page and
 * the action queued for after closing can be looked up in its action lists. showPage checks the
 * URL, builds a window around a WebBrowser, hooks navigation and closing, sizes and places the
 * window, then navigates and shows it. Callers set the after-close action or update before the
 * dialog closes, and onClosed uses each request once. Only one description is held, so a dialog
 * opened while another is showing replaces it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace Dialog_API
{
    /// <summary>
    /// Shows the dialogs the dialog server describes: a window with a browser on the page of
    /// General.content, sized and placed from Size/Pos, modal when asked. Links "action:&lt;uid&gt;"
    /// on the page run that action through DialogAPI.GetAction (and close the dialog when the
    /// action says so). The offline buy-now and the pre-buy dialog use the texts of
    /// BuyNowResources.xaml / PreBuyNowResources.xaml.
    /// </summary>
    public class DialogManager
    {
        private readonly DialogAPIData data;
        /// <summary>
        /// Set when a page is shown and cleared on close; GetActionObjectByID returns null while it
        /// is null.
        /// </summary>
        private CDialogDescription currentDescription;
        /// <summary>
        /// This id and the update flag below are one-shot requests that onClosed uses and resets.
        /// </summary>
        private string afterCloseActionID;
        private bool afterCloseUpdate;

        public DialogManager(DialogAPIData data)
        {
            this.data = data;
        }

        public bool ShowDialog(CDialogDescription description, EnumTormeraFeatures feature = EnumTormeraFeatures.None)
        {
            // A description without general content shows nothing and returns false.
            if (description == null || description.General == null || string.IsNullOrEmpty(description.General.content))
            {
                return false;
            }
            return showPage(description, description.General.content, feature);
        }

        /// <summary>
        /// The offline buy-now: the fixed text of the resources, offering the buy-now page.
        /// </summary>
        public bool ShowFixedDialog(CDialogDescription description, EnumTormeraFeatures feature)
        {
            // With a server description the regular dialog is shown; the offline message box
            // appears only without one, and that path always returns true.
            if (description != null)
            {
                return ShowDialog(description, feature);
            }
            string text = GetResourceString("BuyNowResources", "BuyNowDlg_Offline_Text", "The purchase page cannot be opened without an internet connection.");
            string title = GetResourceString("BuyNowResources", "BuyNowDlg_Title", "Buy now");
            MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Information);
            return true;
        }

        public void ShowPreBuyDialog(preBuyNowFeatures preFeature, out bool userWantsBuyNow)
        {
            // The feature-specific key (PreBuyNow_ plus the enum name) is tried first; its null
            // fallback makes a missing key yield null, so the default text is used instead.
            string text = GetResourceString("PreBuyNowResources", "PreBuyNow_" + preFeature, null)
                          ?? GetResourceString("PreBuyNowResources", "PreBuyNow_Default", "This feature is limited in your edition. Do you want to buy the full version?");
            string title = GetResourceString("PreBuyNowResources", "PreBuyNow_Title", "Buy now");
            // Only Yes counts as wanting to buy; No or closing the box gives false.
            userWantsBuyNow = MessageBox.Show(text, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public void ShowStashimiIAMDialog(string url)
        {
            // The description carries no Size or Pos, so the window keeps the 800 by 600 default
            // and is centred; the result of showPage is ignored.
            var description = new CDialogDescription { General = new DialogDescriptionGeneral { content = url, modal = true } };
            showPage(description, url, EnumTormeraFeatures.BuyNow);
        }

        public void SetAfterCloseActionID(string actionID)
        {
            afterCloseActionID = actionID;
        }

        public void SetAfterCloseAction_UpdateTormera()
        {
            afterCloseUpdate = true;
        }

        /// <summary>
        /// The action of the dialog shown (its own or its in-app page's list) with that uid.
        /// </summary>
        public ActionIDObject GetActionObjectByID(string actionID)
        {
            var d = currentDescription;
            if (d == null)
            {
                return null;
            }
            // Searches the dialog's own actions first and falls back to the in-app page's actions.
            return WebCtrlDataModel.getActionIDObject(d.Actions, actionID) ?? (d.InAppPage != null ? WebCtrlDataModel.getActionIDObject(d.InAppPage.Actions, actionID) : null);
        }

        public void SizeAndPositionWindow(Window wnd, DialogSize size, DialogPos pos, bool isFrameless)
        {
            if (isFrameless)
            {
                wnd.WindowStyle = WindowStyle.None;
                wnd.ResizeMode = ResizeMode.NoResize;
            }
            // Only a positive width and height replace the window size; otherwise the current size
            // stays.
            if (size != null && size.width > 0 && size.height > 0)
            {
                wnd.SizeToContent = SizeToContent.Manual;
                wnd.Width = size.width;
                wnd.Height = size.height;
            }
            var area = SystemParameters.WorkArea;
            // NaN means no explicit size, so 600 by 400 is assumed when placing the window.
            double w = double.IsNaN(wnd.Width) ? 600 : wnd.Width;
            double h = double.IsNaN(wnd.Height) ? 400 : wnd.Height;
            // Anchors are matched case-insensitively; a missing or unknown anchor centres the
            // window.
            string anchor = pos != null && pos.anchor != null ? pos.anchor.ToLowerInvariant() : "center";
            int dx = pos != null ? pos.x : 0;
            int dy = pos != null ? pos.y : 0;
            wnd.WindowStartupLocation = WindowStartupLocation.Manual;
            // The offsets move the window inward from the chosen corner: topright with a work-area
            // right edge of 1920, width 800 and x 10 gives Left 1110. When centring, the offsets
            // shift the window instead.
            switch (anchor)
            {
                case "topleft": wnd.Left = area.Left + dx; wnd.Top = area.Top + dy; break;
                case "topright": wnd.Left = area.Right - w - dx; wnd.Top = area.Top + dy; break;
                case "bottomleft": wnd.Left = area.Left + dx; wnd.Top = area.Bottom - h - dy; break;
                case "bottomright": wnd.Left = area.Right - w - dx; wnd.Top = area.Bottom - h - dy; break;
                default: wnd.Left = area.Left + (area.Width - w) / 2 + dx; wnd.Top = area.Top + (area.Height - h) / 2 + dy; break;
            }
        }

        private bool showPage(CDialogDescription description, string url, EnumTormeraFeatures feature)
        {
            Uri uri;
            // Only absolute URLs are accepted; any other URL is logged and nothing is shown.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "DialogManager: invalid dialog url " + url);
                return false;
            }
            try
            {
                // Stored before the window exists so the navigation handler and onClosed see this
                // dialog's actions.
                currentDescription = description;
                var browser = new WebBrowser();
                var wnd = new Window
                {
                    Title = description.General != null && description.General.title != null ? description.General.title : string.Empty,
                    Content = browser,
                    Width = 800,
                    Height = 600,
                    ShowInTaskbar = false
                };
                browser.Navigating += (s, e) =>
                {
                    string actionID;
                    // An action link is cancelled instead of loaded, and the action is passed on
                    // even when it is not found; a missing action, or one marked closeDlgOnClick,
                    // closes the window.
                    if (e.Uri != null && DialogAPI.parseActionUrl(e.Uri.OriginalString, out actionID))
                    {
                        e.Cancel = true;
                        var action = GetActionObjectByID(actionID);
                        DialogAPI.Instance.GetAction(action);
                        if (action == null || action.closeDlgOnClick)
                        {
                            wnd.Close();
                        }
                    }
                };
                wnd.Closed += (s, e) => onClosed();
                // Placement runs after Width and Height are set above, so the 800 by 600 default
                // applies when the description has no size.
                SizeAndPositionWindow(wnd, description.Size, description.Pos, description.General != null && description.General.frameless);
                browser.Navigate(uri);
                // ShowDialog blocks until the window closes, so for a modal dialog onClosed has
                // already run when true is returned.
                if (description.General != null && description.General.modal)
                {
                    wnd.ShowDialog();
                }
                else
                {
                    wnd.Show();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while building or showing the window is logged and reported as
                // false.
                Logger.Instance().DialogAPILog(LogLevels.logERROR, "DialogManager: showing the dialog failed: " + ex.Message);
                return false;
            }
        }

        private void onClosed()
        {
            // The id is read and cleared before it runs, so an action that opens a new dialog does
            // not find it again; an id not in the lists is sent as a bare action whose source is
            // afterclose.
            var actionID = afterCloseActionID;
            afterCloseActionID = null;
            if (!string.IsNullOrEmpty(actionID))
            {
                var action = GetActionObjectByID(actionID) ?? new ActionIDObject { uid = actionID, source = "afterclose" };
                DialogAPI.Instance.GetAction(action);
            }
            if (afterCloseUpdate)
            {
                afterCloseUpdate = false;
                IxroVex.Utils.EasyUpdateHelper.Instance.RunUpdate();
            }
            // Cleared last so the lookup above can still use this dialog's actions.
            currentDescription = null;
        }

        /// <summary>
        /// A string of one of the Dialog API resource dictionaries, or the fallback.
        /// </summary>
        public static string GetResourceString(string dictionary, string key, string fallback)
        {
            try
            {
                // The dictionary is loaded from the IxroVex assembly on every call; a missing
                // file, a missing key or a value that is not a string all give the fallback.
                var res = Application.LoadComponent(new Uri("IxroVex;component/DialogAPI/Dialogs/" + dictionary + ".xaml", UriKind.Relative)) as ResourceDictionary;
                if (res != null && res.Contains(key))
                {
                    return res[key] as string ?? fallback;
                }
            }
            catch (Exception)
            {
            }
            return fallback;
        }
    }
}
