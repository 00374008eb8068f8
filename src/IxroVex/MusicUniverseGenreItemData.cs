using System;
using System.Globalization;
using System.Linq;
using Point = System.Windows.Point;

namespace IxroVex
{
	/// <summary>
	/// A genre label of the Music Universe map. Genres come in three levels (super-super genre,
	/// super genre, genre) that the genre section fades in and out with the zoom. The label is
	/// drawn at InitalHeight (in map units) and grows with the zoom (ZoomFactor).
	/// </summary>
	public class MusicUniverseGenreItemData : MusicUniverseBaseItem
	{
		public enum GenreLevelEnum
		{
			SuperSuper,
			Super,
			Normal
		}

		public MusicUniverseGenreItemData(int itemId, string text, Point pos, double initialHeight, GenreLevelEnum level, string uid, int color, MusicUniverseDataModel parentDataModel)
			: base(itemId, text, pos, 1.0, 1.0, uid, color, color, null, parentDataModel)
		{
			InitalHeight = initialHeight > 0 ? initialHeight : 1.0;
			GenreLevel = level;
			ZoomFactor = 1.0;
		}

		public GenreLevelEnum GenreLevel { get; private set; }

		/// <summary>
		/// Label height in map units at zoom 1.
		/// </summary>
		public double InitalHeight { get; private set; }

		private double zoomFactor = 1.0;
		public double ZoomFactor
		{
			get { return zoomFactor; }
			set
			{
				if (zoomFactor != value)
				{
					zoomFactor = value;
					Notify("ZoomFactor");
					Notify("FontSize");
				}
			}
		}

		/// <summary>
		/// Font size of the label for the current zoom.
		/// </summary>
		public double FontSize
		{
			get { return InitalHeight * ZoomFactor; }
		}

		private double opacity = 1.0;
		public double Opacity
		{
			get { return opacity; }
			set
			{
				if (opacity != value)
				{
					opacity = value;
					Notify("Opacity");
				}
			}
		}

		/// <summary>
		/// Expects six ';'-separated fields: name, level (0 super-super, 1 super, 2 genre), x, y,
		/// initial height, uid; an optional seventh is the hex colour. Numbers use the invariant
		/// culture. Any other field count throws.
		/// </summary>
		public static MusicUniverseGenreItemData LoadFromText(string line, MusicUniverseDataModel dataModelParent, int itemID)
		{
			string[] fields = line.Split(';');
			if (fields.Count() != 6 && fields.Count() != 7)
				throw new Exception("invalid MusicUniverseGenreItemData format");

			NumberFormatInfo nf = CultureInfo.InvariantCulture.NumberFormat;
			int level = int.Parse(fields[1], nf);
			if (level < 0 || level > 2)
				throw new Exception("invalid MusicUniverseGenreItemData level");
			double posx = Double.Parse(fields[2], nf);
			double posy = Double.Parse(fields[3], nf);
			double height = Double.Parse(fields[4], nf);
			int color = (fields.Count() == 7 && fields[6].Length > 0) ? int.Parse(fields[6], NumberStyles.AllowHexSpecifier) : 0;

			return new MusicUniverseGenreItemData(itemID, fields[0], new Point(posx, posy), height, (GenreLevelEnum)level, fields[5], color, dataModelParent);
		}
	}
}
