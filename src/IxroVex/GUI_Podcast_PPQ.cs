/*
 * Holds bindable singletons for the post-processing queue view: status flags and counters, plus a
 * model that owns the observable collection of queue items. Add and remove requests are posted to
 * the UI thread through UIDispatcher.BeginInvoke. The collection changes only on that thread, and
 * after each change ProcessingCounter is set to the collection's count. DownloadLimit reads and
 * writes the shared post-processing config.
 */
using SolneTor;
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxroVex
{
	/// <summary>
	/// Single shared instance. Each setter raises a change notification through SetAndNotify.
	/// </summary>
	public class PPQCountersAndStatus : ManagedInterfaces.BindableObject
	{
		static PPQCountersAndStatus()
		{
			Instance = new PPQCountersAndStatus();
		}
			
		public static PPQCountersAndStatus Instance { get; private set; }

		private bool isPPQVisible = false;
		public bool IsPPQVisible
		{
			get
			{
				return isPPQVisible;
			}
			set
			{
				SetAndNotify(ref isPPQVisible, value);
			}
		}

		private int processingCounter = 0;
		public int ProcessingCounter
		{
			get
			{
				return processingCounter;
			}
			set
			{
				SetAndNotify(ref processingCounter, value);
			}
		}

		/// <summary>
		/// Not updated anywhere in this model.
		/// </summary>
		private int filteredCounter = 0;
		public int FilteredCounter
		{
			get
			{
				return filteredCounter;
			}
			set
			{
				SetAndNotify(ref filteredCounter, value);
			}
		}
	}

	public class PPQDataModel : ManagedInterfaces.BindableObject
	{
		private bool hasFailedItems = false;

		#region Singleton pattern

		static PPQDataModel()
		{
			Instance = new PPQDataModel();
		}

		public static PPQDataModel Instance { get; private set; }

		protected PPQDataModel()
		{
			ProcessingItems = new ObservableCollection<PPQGuiItem>();
		}

		#endregion Singleton pattern

        /// <summary>
        /// Returns before the items are added. The lambda keeps a reference to the list, so changes
        /// made to it before the dispatch runs are what gets added.
        /// </summary>
        public void AddItemsToGui(List<PPQGuiItem> newItems)
		{
            UIDispatcher.BeginInvoke(() => AddItemsOnMainThread(newItems));
		}

        public void RemoveItemsFromGui(List<PPQGuiItem> itemsToBeRemoved)
		{
            UIDispatcher.BeginInvoke(() => RemoveItemsOnMainThread(itemsToBeRemoved));
		}

        public ObservableCollection<PPQGuiItem> ProcessingItems { get; private set; }

		public bool HasFailedItems
		{
			get
			{
				return hasFailedItems;
			}
			set
			{
				SetAndNotify(ref hasFailedItems, value);
			}
		}


		/// <summary>
		/// Builds a new list on each call, so callers can change it freely.
		/// </summary>
		public static List<int> getDownloadLimitAllowedValues() { return new List<int>(){ 1, 2, 3, 4, 5, 10, 15, 20, 30, 50}; }

		public System.Collections.IEnumerable DownloadLimitValues
		{
			get { return getDownloadLimitAllowedValues(); }
		}

		/// <summary>
		/// Writes the config and raises the notification only when the value actually changes.
		/// </summary>
		public virtual int DownloadLimit
		{
			get
			{
				return ManagedConfig.PostProcessingConfig.Instance.MaxDownloadLimit;
			}
			set
			{
				if(ManagedConfig.PostProcessingConfig.Instance.MaxDownloadLimit != value)
				{
					ManagedConfig.PostProcessingConfig.Instance.MaxDownloadLimit = value;
					Notify("DownloadLimit");
				}
			}
		}

        private void AddItemsOnMainThread(List<PPQGuiItem> newItems)
		{
            foreach(var item in newItems)
			{
                ProcessingItems.Add(item);
            }
			UpdateCountersOnMainThread();
        }

        /// <summary>
        /// An item that is not in the collection is skipped, because ObservableCollection.Remove
        /// returns false for it.
        /// </summary>
        private void RemoveItemsOnMainThread(List<PPQGuiItem> items)
		{
			foreach(var item in items)
			{
                ProcessingItems.Remove(item);
			}
			UpdateCountersOnMainThread();
        }

		private void UpdateCountersOnMainThread()
		{
            PPQCountersAndStatus.Instance.ProcessingCounter = ProcessingItems.Count;
		}
    }

    /// <summary>
    /// Wraps one queue entry: item data, the shared processing state, and a native pointer that is
    /// only stored here.
    /// </summary>
    public class PPQGuiItem : ManagedInterfaces.BindableObject
    {
        private TormeraItemData itemData;
        protected ManagedSolneTortate itemState;

        public PPQGuiItem(TormeraItemData data, ManagedSolneTortate state, IntPtr unmanagedItem)
        {
            itemData = data;
            itemState = state;
            UnmanagedPPQItem = unmanagedItem;
        }

        public TormeraItemData ItemData
        {
            get { return itemData; }
        }

        public ManagedSolneTortate TormeraItem
        {
            get { return itemState; }
        }

		public IntPtr UnmanagedPPQItem { get; private set; }
    }
}
