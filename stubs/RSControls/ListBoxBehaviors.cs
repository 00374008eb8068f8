// Replaces BelsaTra.RSControls.ListBoxBehaviors of the maker's RSControls library: attached behaviour that
// scrolls a ListBox when its items change (ListBoxBehaviors.Autoscroll="ScrollToTop" etc.). Data models hold the
// wanted Autoscroll value and switch it off (functionDisabled / None) while they refill a list.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace BelsaTra.RSControls
{
    public static class ListBoxBehaviors
    {
        public enum Autoscroll
        {
            /// <summary>No scrolling on changes.</summary>
            None,
            /// <summary>Scrolling switched off for a while (e.g. during a refresh).</summary>
            functionDisabled,
            /// <summary>Scroll to the first item when the items change.</summary>
            ScrollToTop,
            /// <summary>Scroll to the last item when items are added.</summary>
            ScrollToBottom,
            /// <summary>Keep the selected item in view.</summary>
            ScrollToSelected,
        }

        public static readonly DependencyProperty AutoscrollProperty = DependencyProperty.RegisterAttached(
            "Autoscroll", typeof(Autoscroll), typeof(ListBoxBehaviors), new PropertyMetadata(Autoscroll.None, OnAutoscrollChanged));

        public static Autoscroll GetAutoscroll(DependencyObject obj)
        {
            return (Autoscroll)obj.GetValue(AutoscrollProperty);
        }

        public static void SetAutoscroll(DependencyObject obj, Autoscroll value)
        {
            obj.SetValue(AutoscrollProperty, value);
        }

        private static readonly DependencyProperty HookedProperty = DependencyProperty.RegisterAttached(
            "AutoscrollHooked", typeof(bool), typeof(ListBoxBehaviors), new PropertyMetadata(false));

        private static void OnAutoscrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listBox = d as ListBox;
            if (listBox == null || (bool)listBox.GetValue(HookedProperty))
                return;
            listBox.SetValue(HookedProperty, true);
            ((INotifyCollectionChanged)listBox.Items).CollectionChanged += (s, args) => OnItemsChanged(listBox, args);
            listBox.SelectionChanged += (s, args) =>
            {
                if (GetAutoscroll(listBox) == Autoscroll.ScrollToSelected && listBox.SelectedItem != null)
                    listBox.ScrollIntoView(listBox.SelectedItem);
            };
        }

        private static void OnItemsChanged(ListBox listBox, NotifyCollectionChangedEventArgs args)
        {
            if (listBox.Items.Count == 0)
                return;
            switch (GetAutoscroll(listBox))
            {
                case Autoscroll.ScrollToTop:
                    if (args.Action == NotifyCollectionChangedAction.Reset || args.Action == NotifyCollectionChangedAction.Add
                        || args.Action == NotifyCollectionChangedAction.Replace)
                        listBox.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (listBox.Items.Count > 0)
                                listBox.ScrollIntoView(listBox.Items[0]);
                        }));
                    break;
                case Autoscroll.ScrollToBottom:
                    if (args.Action == NotifyCollectionChangedAction.Add || args.Action == NotifyCollectionChangedAction.Reset)
                        listBox.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (listBox.Items.Count > 0)
                                listBox.ScrollIntoView(listBox.Items[listBox.Items.Count - 1]);
                        }));
                    break;
                case Autoscroll.ScrollToSelected:
                    if (listBox.SelectedItem != null)
                        listBox.ScrollIntoView(listBox.SelectedItem);
                    break;
            }
        }
    }
}
