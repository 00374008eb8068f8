/*
 * Singleton that holds the item shown in the main window, the item display window and the player.
 * The static constructor builds it after the no-selection placeholder. setDisplayItemNEW swaps the
 * current item, moves the PropertyChanged subscription to the new item, notifies, and raises the
 * content-changed event. Any property change on the current item also raises that event, and each
 * raise queues an accent-colour refresh on the UI dispatcher. The sizing section gives minimum
 * heights that depend on edit mode, and CanEdit may queue actionIncreaseItemDisplayHeight to make
 * room. UpdateNext_Prev forwards the next and previous button state to the current display list.
 */
using System;
using System.ComponentModel;
using System.Windows;
using IxroVex;
using GlobalPlayer;
using log4net;
using ManagedInterfaces;
using BelsaTra.RSControls;
using BelsaTra.Utils;
using RSControls;

namespace SolneTor
{
    // This is a singleton class containing all data about what is displayed in the main window, and item display window, or in the player.
    public class GlobalItemDisplayDataModel : BindableObject
    {
        private static ItemDisplayData noSelectionItem;

        static GlobalItemDisplayDataModel()
        {
            // The placeholder must exist before Instance is built, because the instance
            // constructor and the currentDisplayItem initializer both read noSelectionItem.
            noSelectionItem = new NoSelectionItem();
            Instance = new GlobalItemDisplayDataModel();
        }

        private event EventHandler ItemDisplayContentChangedEvent;

        public event EventHandler OnItemDisplayContentChanged
        {
            add
            {
                if (ItemDisplayContentChangedEvent != null)
                {
                    lock (ItemDisplayContentChangedEvent)
                    {
                        // The first subscriber creates the delegate; later ones are combined with
                        // it, and a removal when there are no subscribers does nothing.
                        ItemDisplayContentChangedEvent += value;
                    }
                }
                else
                {
                    ItemDisplayContentChangedEvent = new EventHandler(value);
                }
            }

            remove
            {
                if (ItemDisplayContentChangedEvent != null)
                {
                    lock (ItemDisplayContentChangedEvent)
                    {
                        ItemDisplayContentChangedEvent -= value;
                    }
                }
            }
        }

        #region DATAMODEL

        private PropertyChangedEventHandler ehPropertyChanged;

        private GlobalItemDisplayDataModel()
        {
            EmptyItem = noSelectionItem;
            // One stored handler is used for both the subscription and the unsubscription of the
            // current item.
            ehPropertyChanged = currentDisplayItem_PropertyChanged;
        }
        
        ItemDisplayData currentDisplayItem = noSelectionItem;

        public ItemDisplayData EmptyItem { get; }

        public static GlobalItemDisplayDataModel Instance { get; private set; }

        public PlayList CurrentDisplayList { get; set; }
        public void replacePlaylists(PlayList oldPlaylist, PlayList newPlaylist)
        {
            // The list is replaced only if the old playlist is the current one; otherwise the call
            // does nothing.
            if (CurrentDisplayList == oldPlaylist)
            {
                CurrentDisplayList = newPlaylist;
            }
        }

        public bool setDisplayItemNEW(ItemDisplayData newItem)
        {
            bool changed = false;

            // A null item becomes the placeholder, so CurrentDisplayItem is never null. Passing
            // null while the placeholder is already shown therefore returns false.
            if (newItem == null) newItem = noSelectionItem;

            if (currentDisplayItem != newItem)
            {
                changed = true;

                // The old item is unsubscribed before the swap, and the new item is subscribed
                // only after the notifications, so its property changes during those callbacks
                // raise no extra content event.
                currentDisplayItem.PropertyChanged -= ehPropertyChanged;

                currentDisplayItem = newItem;
                Notify("CurrentDisplayItem");
                raiseItemDisplayContentChangedEvent();
                // The player controls are told about every swap, including a swap to the
                // placeholder.
                GlobalPlayerControlsDataModel.Instance.onDisplayOrPlayingItemChanged();

                currentDisplayItem.PropertyChanged += ehPropertyChanged;
            }

            return changed;
        }
        

        public ItemDisplayData CurrentDisplayItem
        {
            get { return currentDisplayItem; }
        }

        private void currentDisplayItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            raiseItemDisplayContentChangedEvent();
        }

        #endregion

        #region SIZING_DEPENDENCIES

        bool isEditMode;
        bool isAnyTagModified;

        public bool IsEditMode
        {
            get { return isEditMode; }
            set
            {
                if (isEditMode != value)
                {
                    isEditMode = value;
                    // Both main-window minimum heights depend on IsEditMode, so they are
                    // renotified with it.
                    Notify("IsEditMode");
                    Notify("MinHeightForMainWndGrids_MP");
                    Notify("MinHeightForMainWndGrids_TAB");
                    // In edit mode the item display window minimum is 85 + 345 = 430, and in
                    // read-only mode it is 85 + 170 = 255.
                    GlobalPlayerControlsDataModel.Instance.UpdateItemDisplayOnlyWindowMinHeightBecauseOfEditing(
                        Instance.MinHeightForItemDisplayOnly);
                    if (actionIncreaseItemDisplayHeight != null)
                    {
                        // The growth action is queued on the dispatcher and runs after this setter
                        // returns.
                        UIDispatcher.BeginInvoke(actionIncreaseItemDisplayHeight);
                    }
                }
            }
        }


        public bool IsAnyTagModified
        {
            get { return isAnyTagModified; }
            set { SetAndNotify(ref isAnyTagModified, value, "IsAnyTagModified"); }
        }


        double currentHeight;

        public double CurrentHeight
        {
            get { return currentHeight; }
            // The value is stored without any notification; CanEdit reads it.
            set
            {
                if (value != currentHeight)
                {
                    currentHeight = value;
                }
            }
        }

        #region heights

        const double dEditingModeTaskbarHeight = 40;
        const double dEditingMinHeightForTheGridsInMainWnd = 195;
        public double MinHeightEditing
        {
            get { return dEditingMinHeightForTheGridsInMainWnd; }
        }

        const double dReadOnlyMinHeightForTheGridsInMainWnd_MP = 50;
        public double MinHeightForMainWndGrids_MP
        {
            // The minimum is 195 while editing and 50 in read-only mode.
            get { return IsEditMode ? dEditingMinHeightForTheGridsInMainWnd : dReadOnlyMinHeightForTheGridsInMainWnd_MP; }
        }
        
        const double dReadOnlyMinHeightForTheGridsInMainWnd_TAB = 50;
        public double MinHeightForMainWndGrids_TAB
        {
            get { return IsEditMode ? dEditingMinHeightForTheGridsInMainWnd : dReadOnlyMinHeightForTheGridsInMainWnd_TAB; }
        }

        const double dEditingMinHeightForItemDisplayOnly = 345;
        const double dReadOnlyMinHeightForItemDisplayOnly = 170;
        public double MinHeightForItemDisplayOnly
        {
            get { return 85 + (IsEditMode ? dEditingMinHeightForItemDisplayOnly : dReadOnlyMinHeightForItemDisplayOnly); }
        }
        #endregion

        const double dMyMinHeightForEditing = 195;
        public Action actionIncreaseItemDisplayHeight;

        public bool CanEdit()
        {
            // Editing is allowed if edit mode is already on, or if the current height is at least
            // 195; otherwise WillIncreaseItemDisplayHeight decides.
            if (IsEditMode) return true;
            if (CurrentHeight >= dMyMinHeightForEditing) return true;
            return WillIncreaseItemDisplayHeight();
        }

        private bool WillIncreaseItemDisplayHeight()
        {
            // Growth is tried only when the item display is embedded or on a tab.
            if (MainWndStatus.Instance.ItemDisplayPosition == MainWndStatus.eItemDisplayPosition.Embedded ||
                MainWndStatus.Instance.ItemDisplayPosition == MainWndStatus.eItemDisplayPosition.Tab)
            {
                if (MainWndStatus.Instance.MaxHeightAvailableForEmbeddedItemDisplay >= dMyMinHeightForEditing &&
                    actionIncreaseItemDisplayHeight != null)
                {
                    // This check has a side effect: returning true also queues the growth. For
                    // example, with a height of 150, an embedded display, 300 available and an
                    // action set, the action is queued and CanEdit returns true.
                    UIDispatcher.BeginInvoke(actionIncreaseItemDisplayHeight);
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region ErrorMessages

        string message_EditModeIsNotPossible = "Edit mode is not possible, please resize!";

        public void setMessage_CannotEnterEditMode(string value)
        {
            // This replaces the default text shown by displayMessage_CannotEnterEditMode.
            message_EditModeIsNotPossible = value;
        }

        public void displayMessage_CannotEnterEditMode()
        {
            // The message box is modal, owned by the main window, and uses the main window's title
            // as its caption.
            MessageBox.Show(Application.Current.MainWindow, message_EditModeIsNotPossible, Application.Current.MainWindow.Title);
        }

        #endregion

        #region ItemDisplayContentChangedEvent

        void raiseItemDisplayContentChangedEvent()
        {
            // The refresh is only queued here, so subscribers run before the brushes actually
            // change.
            UpdateAccentColorBrushes();
            if (ItemDisplayContentChangedEvent != null)
            {
                ItemDisplayContentChangedEvent(this, new EventArgs());
            }
        }

        #endregion

        private void UpdateAccentColorBrushes()
        {
            UIDispatcher.BeginInvoke(() =>
            {
                // The item is read when the queued action runs, not when it is queued, so the
                // brushes follow whichever item is current at that moment; the picture path is
                // preferred over the picture itself.
                if (currentDisplayItem.PrimaryPicturePath != null)
                {
                    SkinHelper.UpdateImageAccentColorBrushes(
                        ct => DominantColorHelper.GetDominantColor(ct, currentDisplayItem.PrimaryPicturePath));
                }
                else
                {
                    SkinHelper.UpdateImageAccentColorBrushes(
                        ct => DominantColorHelper.GetDominantColor(ct, currentDisplayItem.PrimaryPicture));
                }
            });
        }


        #region Sliding between items commands
        
        public bool IsNextEnabled { get; private set; }

        public bool IsPrevEnabled { get; private set; }

        public void UpdateNext_Prev(bool next, bool prev)
        {
            IsNextEnabled = next;
            IsPrevEnabled = prev;
            // CurrentDisplayList must be set before this call. The two flags are stored without
            // change notification.
            CurrentDisplayList.updateNextAndPrevButtonsStateFromServerResponse(IsNextEnabled, IsPrevEnabled);
        }

        #endregion
    }
}
