/*
 * Names the four layouts in which a view can display its items.
 */
using MOP;

namespace MOP
{
	public enum ViewDisplayType
	{
		SimpleList,
    ImageList,
    RichList,
    ColumnTable

	}
	
}
