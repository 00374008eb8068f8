/*
 * Finds the items whose Position lies inside a rectangle widened by a margin. LoadData must run
 * first: it builds X-sorted and Y-sorted coordinate lists with matching item ids, plus an
 * id-to-item map. GetItemsBetweenLimits binary searches both sorted lists and intersects the
 * results. GetItemsBetweenLimitsFromList instead scans a given list one item at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxroVex;


namespace IxroVex
{
	public class MusicUniverseLimitsDataHelper
	{
		MusicUniverseDataModel _parent; //(dependency injection)
		
		List<int> _sortedListIDBy_X = new List<int>();
		List<double> _sortedListBy_X = new List<double>();

		List<int> _sortedListIDBy_Y = new List<int>();
		List<double> _sortedListBy_Y = new List<double>();

		Dictionary<int, MusicUniverseBaseItem> _itemsMap = new Dictionary<int, MusicUniverseBaseItem>();

		//dependecy injection
		public MusicUniverseLimitsDataHelper(MusicUniverseDataModel parentDataModel)
		{
			_parent = parentDataModel;
		}


		public void LoadData(List<MusicUniverseBaseItem> sourceList)
		{

			// Sorts the caller's list in place, so it is left ordered by Y. Each coordinate list
			// stays index-aligned with its id list.
			sourceList.Sort((a, b) => (a.Position.X < b.Position.X ? -1 : 1));
			this._sortedListIDBy_X = sourceList.ConvertAll(i => i.Id);
			this._sortedListBy_X = sourceList.ConvertAll(i => i.Position.X);

			sourceList.Sort((a, b) => (a.Position.Y < b.Position.Y ? -1 : 1) );
			this._sortedListIDBy_Y = sourceList.ConvertAll(i => i.Id);
			this._sortedListBy_Y = sourceList.ConvertAll(i => i.Position.Y);




			this._itemsMap.Clear();
			foreach (var a in sourceList)
			{
				// Add throws ArgumentException if two items share an Id.
				this._itemsMap.Add(a.Id, a);
			}
		}

		static double MIN_ITEM_SIZE = 100;
		private int Find_Min(List<double> list, double value)
		{
			int result = -1;
			int index = list.BinarySearch(value);
			if (index < 0)
			{
				// When the value is not found, ~index is the position of the first larger element,
				// e.g. searching 0.2 in 0.1, 0.3, 0.5 gives 1.
				result = ~index;
			}
			else
			{
				result = index;
			}
			return result;
		}
		private int Find_Max(List<double> list, double value)
		{
			int result = -1;
			int index = list.BinarySearch(value);
			if (index < 0)
			{
				//the -1 here compensates for the fact that the element at ~index lies beyond the limit
				result = ~index - 1;
			}
			else
			{
				result = index;
			}
			return result;
		}

		public List<MusicUniverseBaseItem> GetItemsBetweenLimitsFromList(List<MusicUniverseBaseItem> source, double minX, double maxX, double minY, double maxY)
		{
			var result = new List<MusicUniverseBaseItem>();

			// Converts the margin of 100 into Position units, e.g. viewport width 1000 gives 0.1.
			// The bounds in this method are exclusive.
			var v1 = MIN_ITEM_SIZE / this._parent.ViewportRectangle.Width;
			var v2 = MIN_ITEM_SIZE / this._parent.ViewportRectangle.Height;

			minX -= v1;
			maxX += v1;
			minY -= v2;
			maxY += v2;

			foreach (var item in source)
			{
				if (item.Position.X > minX && item.Position.X < maxX && item.Position.Y > minY && item.Position.Y < maxY)
				{
					result.Add(item);
				}
			}

			return result;
		}
		public List<MusicUniverseBaseItem> GetItemsBetweenLimits(double minX, double maxX, double minY, double maxY)
		{
			var result = new List<MusicUniverseBaseItem>();

			var v1 = MIN_ITEM_SIZE / this._parent.ViewportRectangle.Width;
			var v2 = MIN_ITEM_SIZE / this._parent.ViewportRectangle.Height;

			var indexMinX = this.Find_Min(this._sortedListBy_X, minX - v1);
			var indexMaxX = this.Find_Max(this._sortedListBy_X, maxX + v1);

			var indexMinY = this.Find_Min(this._sortedListBy_Y, minY - v2);
			var indexMaxY = this.Find_Max(this._sortedListBy_Y, maxY + v2);

			// When no coordinate falls in range, Find_Max returns one less than Find_Min and the
			// range is empty. For example, 0.35 to 0.45 in 0.1, 0.3, 0.5 gives indexes 2 and 1.
			var x = this._sortedListIDBy_X.GetRange(indexMinX, indexMaxX - indexMinX + 1);
			var y = this._sortedListIDBy_Y.GetRange(indexMinY, indexMaxY - indexMinY + 1);


			// Intersect keeps the X order and removes duplicate ids, so each item found in both
			// ranges appears once.
			var intersecResult = x.Intersect(y);
			
			foreach (var act in intersecResult)
			{
				result.Add(this._itemsMap[act]);
			}

			return result;
		}
	}

}
