/*
 * Represents a non-playable list entry that asks the base to show all results of a group. It
 * disables itself on first use, so later calls do nothing until IsEnabled is set back.
 */
using IxroVex;
using jData;
using log4net;

namespace SearchMusic
{
	public class ShowAllResultsOfGroupItem : SearchMusicItemBase
	{
		private bool isEnabled = true;

		public ShowAllResultsOfGroupItem(ListItem groupItem , ShowAllHandler showAllHandler)
			: base(groupItem, false)
		{
			this.showAllHandler = showAllHandler;
			IsPlayable = false;
		}

		public override void ShowAll(int groupID)
		{
			// Calls are ignored while disabled or without a list item. Disabling before the base
			// call blocks re-entry.
			if ((!IsEnabled) || (ListItemData == null))
				return;
			IsEnabled = false;
			base.ShowAll(groupID);
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled != value)
				{
					isEnabled = value;
					Notify("IsEnabled");
				}
			}
		}

		public override string ToString()
		{
			return "ShowAll[i=" + ListItemData.itemID + "]." + ListItemData;
		}
	}
}
