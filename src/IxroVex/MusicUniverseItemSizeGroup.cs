/*
 * Collects items that share one visibility mode, up to a capacity of ElementsInGroup. AddItem sets
 * each item's ItemSize from the group's mode: small for Labels_And_Points and points otherwise.
 * Callers use IsGroupFull to know when to move on to another group. Changing the capacity after
 * construction runs the callback passed to the constructor.
 */
using ManagedInterfaces;
using System;
using System.Collections.Generic;

namespace IxroVex
{
    public class MusicUniverseItemSizeGroup : BindableObject
    {
        private List<MusicUniverseBaseItem> _items;
        public List<MusicUniverseBaseItem> Items
        {
            get { return _items; }
        }

        private System.Action updateElemnetNUmber;

        private MusicUniverseItemVisibility _itemSize;

        public Action UpdateElemnetNmber
        {
            get { return updateElemnetNUmber; }
        }

        /// <summary>
        /// ElementsInGroup is set before the callback field is assigned, so the callback does not
        /// run during construction. The setter also notifies only when n differs from the default
        /// of 10.
        /// </summary>
        public MusicUniverseItemSizeGroup(int n, MusicUniverseItemVisibility s, System.Action updateNUmber)
        {
            ElementsInGroup = n;
            _itemSize = s;
            updateElemnetNUmber = updateNUmber;
            _items = new List<MusicUniverseBaseItem>();
        }


        public MusicUniverseItemVisibility ItemSize
        {
            get { return _itemSize; }
            set
            {
                if (value != _itemSize)
                {
                    _itemSize = value;
                    Notify("ItemSize");
                }
            }
        }

        private int _elementsInGroup = 10;

        public int ElementsInGroup
        {
            get { return _elementsInGroup; }
            set
            {
                if (value != _elementsInGroup)
                {
                    _elementsInGroup = value;
                    Notify("ElementsInGroup");
                    if (UpdateElemnetNmber != null)
                    {
                        UpdateElemnetNmber();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Visability of the last item added, or 0 for an empty group. It is the
        /// smallest value only if items are added in descending visibility order.
        /// </summary>
        public double SmallestVisibility
        {
            get
            {
                if (Items.Count > 0)
                {
                    return Items[Items.Count - 1].Visability;
                }
                return 0;
            }
        }

        /// <summary>
        /// The capacity is not checked here, so the caller must test IsGroupFull before adding.
        /// </summary>
        public void AddItem(MusicUniverseBaseItem item)
        {
            if (ItemSize == MusicUniverseItemVisibility.Labels_And_Points)
            {
                item.ItemSize = MusicUniverseItemSize.small;
            }
            else
            {
                item.ItemSize = MusicUniverseItemSize.points;
            }
            Items.Add(item);
        }

        /// <summary>
        /// Uses &gt;=, so a group with a capacity of 0 or less counts as full from the start.
        /// </summary>
        public bool IsGroupFull()
        {
            return Items.Count >= ElementsInGroup;
        }

        /// <summary>
        /// Clears the group's list, but each removed item keeps the ItemSize that AddItem gave it.
        /// </summary>
        public void RemoveItems()
        {
            Items.Clear();
        }


        public override string ToString()
        {
            return ItemSize.ToString();
        }
    }
}
