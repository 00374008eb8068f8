using System;
using System.Globalization;
using System.Linq;
using Point = System.Windows.Point;

namespace IxroVex
{
	/// <summary>
	/// A track of the Music Universe map. It is placed like an artist and also knows the name of
	/// its artist (the artist filter of the debug panel keeps the tracks of the selected artist).
	/// </summary>
	public class MusicUniverseTrackItemData : MusicUniverseBaseItem
	{
		public MusicUniverseTrackItemData(int itemId, string title, string artistName, Point pos, double visability, double importance, string uid, int color, string pictureUrl, MusicUniverseDataModel parentDataModel)
			: base(itemId, title, pos, visability, importance, uid, color, color, pictureUrl, parentDataModel)
		{
			ArtistName = artistName ?? string.Empty;
		}

		public string ArtistName { get; private set; }

		/// <summary>
		/// Expects nine ';'-separated fields: title, artist, visability, popularity, x, y, uid, hex
		/// colour, image url, with numbers in the invariant culture (the artist format plus the
		/// artist name in second place). Any other field count throws.
		/// </summary>
		public static MusicUniverseTrackItemData LoadFromText(string line, MusicUniverseDataModel dataModelParent, int itemID)
		{
			string[] fields = line.Split(';');
			if (fields.Count() != 9)
				throw new Exception("invalid MusicUniverseTrackItemData format");

			NumberFormatInfo nf = CultureInfo.InvariantCulture.NumberFormat;
			double visability = Double.Parse(fields[2], nf);
			double popularity = Double.Parse(fields[3], nf);
			double posx = Double.Parse(fields[4], nf);
			double posy = Double.Parse(fields[5], nf);
			int color = fields[7].Length > 0 ? int.Parse(fields[7], NumberStyles.AllowHexSpecifier) : 0;

			return new MusicUniverseTrackItemData(itemID, fields[0], fields[1], new Point(posx, posy), visability, popularity, fields[6], color, fields[8], dataModelParent);
		}
	}
}
