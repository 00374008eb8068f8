/*
 * Bindable model for an embedded web control fed by an UpdateBlockWebCtrl. The URL comes from the
 * dialog's General content and the height from its InAppPage. Visibility combines a local flag,
 * the enabled flag and the presence of both parts. Every change to the data or the flags raises
 * IsVisible and Height together, because both depend on all three.
 */
using IxroVex;
using ManagedInterfaces;
using System.Collections.Generic;

namespace Dialog_API
{
    public class WebCtrlDataModel : ManagedInterfaces.BindableObject, InternetDependingTabData
    {
        protected UpdateBlockWebCtrl data = null;

        bool isVisible = true;
        bool isEnabled = true;

        public void notifyDataChanged()
        {
            // New data can change the URL as well as visibility and height.
            Notify("AddressUrl");
            notifyStateChanged();
        }

        public void notifyStateChanged()
        {
            Notify("IsVisible");
            Notify("Height");
        }

        public UpdateBlockWebCtrl Data
        {
            // Write-only; a null or incomplete value hides the control rather than failing.
            set
            {
                data = value;
                notifyDataChanged();
            }
        }

        protected bool HasData
        {
            get { return data != null && data.DialogDescription != null 
                                      && data.DialogDescription.General != null
                                      && data.DialogDescription.InAppPage != null; }
        }

        protected virtual bool CanShow => HasData && IsEnabled;

        public bool IsVisible
        {
            // Example: with data lacking InAppPage, IsVisible stays false even after being set to
            // true, and Height is 0.
            get =>
                isVisible && CanShow;

            set
            {
                if (SetAndNotify(ref isVisible, value, "IsVisible"))
                {
                    notifyStateChanged();
                }
            }
        }

        protected int ServerHeight
        {
            get
            {
                if (!HasData)
                    return 0;
                return data.DialogDescription.InAppPage.height;
            }
        }
        /// <summary>
        /// Height is 0 whenever the control is hidden; otherwise it is the server's InAppPage
        /// height.
        /// </summary>
        public int Height => !IsVisible ? 0 : ServerHeight;

        public string AddressUrl
        {
            get
            {
                if (!HasData)
                    return null;
                return data.DialogDescription.General.content;
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;

            set
            {
                if (SetAndNotify(ref isEnabled, value, "IsEnabled"))
                {
                    notifyStateChanged();
                }
            }
        }

        /// <summary>
        /// Searches the InAppPage actions; with no data the result is null.
        /// </summary>
        public ActionIDObject getActionIDObject(string actionID)
        {
            if (!HasData)
                return null;

            return getActionIDObject(data.DialogDescription.InAppPage.Actions, actionID);
        }

        /// <summary>
        /// The same search in a list of actions (a dialog's too); a null list gives null.
        /// </summary>
        public static ActionIDObject getActionIDObject(List<DialogAction> actions, string actionID)
        {
            if (actions == null)
                return null;

            foreach (var action in actions)
            {
                // Entries without an ID or uid are skipped. The match is exact and case-sensitive,
                // and among duplicate uids the first one wins.
                if (action != null && action.Next_ActionID != null && action.Next_ActionID.uid != null && action.Next_ActionID.uid.Equals(actionID))
                {
                    return action.Next_ActionID;
                }
            }

            return null;
        }
    }
}
