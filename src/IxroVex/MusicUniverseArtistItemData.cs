/*
 * Models an artist node of the music universe. LoadFromText builds one from a semicolon-separated
 * line. The overrides size the node by its ItemSize, centre it on its viewport-scaled Position and
 * decide whether it lies inside the visible area. They also supply a placeholder image when no
 * picture URL is set. UpdateCanvasSizeAndPosition must run after VisualElement is set, or the
 * element is neither moved nor checked for visibility.
 */
using ManagedInterfaces;
using IxroVex;
using IxroVex.Utils;
using BelsaTra.Utils;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Point = System.Windows.Point;
using Size = System.Windows.Size;



namespace IxroVex
{
	public class MusicUniverseArtistItemData : MusicUniverseBaseItem
	{
		public MusicUniverseArtistItemData(int itemId, string text, Point pos, double visability, double importance, string uid, int color_center, int color_edge, string pictureUrl, MusicUniverseDataModel parentDataModel)
			: base(itemId, text, pos, visability, importance, uid, color_center, color_edge, pictureUrl, parentDataModel)
		{ }

		public static MusicUniverseArtistItemData LoadFromText(string line, MusicUniverseDataModel dataModelParent, int itemID)
		{
			MusicUniverseArtistItemData item = null;
			// Expected fields, in order: text, visibility, popularity, x, y, uid, hex color, image
			// URL. A ';' inside any value changes the field count and leads to the exception
			// below.
			string[] fields = line.Split(';');

			if (fields.Count() == 8)
			{
				string text = fields[0];

				// Numbers are parsed with the invariant culture, so '0.5' works under any system
				// locale; a malformed number throws FormatException.
				double visability = Double.Parse(fields[1], CultureInfo.InvariantCulture.NumberFormat);
				double popularity = Double.Parse(fields[2], CultureInfo.InvariantCulture.NumberFormat);
				double posx = Double.Parse(fields[3], CultureInfo.InvariantCulture.NumberFormat);
				double posy = Double.Parse(fields[4], CultureInfo.InvariantCulture.NumberFormat);

				string uid = fields[5];
				int color = 0;
				if (fields[6].Length > 0)
				{
					// The hex value has no prefix, e.g. "FF8800" gives 16746496. An empty field
					// leaves 0, which the base constructor turns into grey 0x2d for both the label
					// and point colors.
					color = int.Parse(fields[6], System.Globalization.NumberStyles.AllowHexSpecifier);
				} 

				string urlImage = fields[7];

				item = new MusicUniverseArtistItemData(itemID, text, new Point(posx, posy), visability, popularity, uid, color, color, urlImage, dataModelParent);
			}
			else
			{
				throw new Exception("invalid MusicUniverseArtistItemData format");
			}

			return item;
		}

		public Size VisualChildSize { get; set; }

		private bool _hasLocalTracks;
		public bool HasLocalTracks
		{
			get
			{
				return this._hasLocalTracks;
			}
			set
			{
				if (value != this._hasLocalTracks)
				{
					this._hasLocalTracks = value;
					base.Notify("HasLocalTracks");
				}
			}
		}

		protected override void UpdateElementSizes()
		{
			base.UpdateElementSizes();
			// The child is a square taken from the size table, e.g. medium3 gives 44 by 44; its
			// height is what the placement below centres on.
			this.VisualChildSize = new Size(_sizes[this.ItemSize], _sizes[this.ItemSize]);
		}

		static double MARGIN = 2;

		public override void UpdateCanvasSizeAndPosition()
		{
			this.UpdateElementSizes();
			// Width is whichever is wider, the rendered element or the child square, while height
			// comes from the child only. For example, Position.X 0.5, viewport width 1000 at left
			// 0 and width 80 give CanvasLeft 460.
			double width = Math.Max(this.VisualElementSize.Width, this.VisualChildSize.Width);
			double height = this.VisualChildSize.Height;

			this.CanvasLeft = this.Position.X * this.DataModelParent.ViewportRectangle.Width + this.DataModelParent.ViewportRectangle.Left - width / 2;
			this.CanvasTop = this.Position.Y * this.DataModelParent.ViewportRectangle.Height + this.DataModelParent.ViewportRectangle.Top - height / 2;

			if (this.VisualElement != null)
			{
				Canvas.SetLeft(this.VisualElement, this.CanvasLeft);
				Canvas.SetTop(this.VisualElement, this.CanvasTop);

				this.SetVisualItemIsVisible();

			}
		}

		public override void SetVisualItemIsVisible()
		{
			var x1 = CanvasLeft + VisualElementSize.Width;
			var y1 = CanvasTop + VisualElementSize.Height;

			// The horizontal test passes when either the left or the right edge lies inside the
			// band from MARGIN to VisibleWidth minus MARGIN. For example, VisibleWidth 800,
			// CanvasLeft -30 and width 40 give a right edge of 10, so it passes; the vertical test
			// uses the same rule.
			if((CanvasLeft >= MARGIN && CanvasLeft <= DataModelParent.VisibleWidth - MARGIN) ||
				(x1 >= MARGIN && x1 <= DataModelParent.VisibleWidth - MARGIN))
			{
				if ((CanvasTop >= MARGIN && CanvasTop <= DataModelParent.VisibleHeight - MARGIN) ||
				(y1 >= MARGIN && y1 <= DataModelParent.VisibleHeight - MARGIN))
				{
					IsVisualItemVisible = true;
				}
				else
				{
					IsVisualItemVisible = false;
				}

			}
			else
			{
				IsVisualItemVisible = false;
			}
		}

		public override ImageBrush ItemImage
		{
			get
			{
				// When a URL exists, the base getter starts the download and sets
				// _isItemImgLoading, so the placeholder is used only when the URL is empty. The
				// placeholder is written straight to _image, without a change notification.
				if (base.ItemImage == null && !_isItemImgLoading)
				{
					object resource = GUIUtils.GetResource("ic_ArtistPlaceholder_VAB", null);
					if (resource != null)
					{
						this._image = new ImageBrush((BitmapImage)resource);
					}

				}

				return _image;
			}
			set
			{
				base.ItemImage = value;
			}
		}
		
	}
}
