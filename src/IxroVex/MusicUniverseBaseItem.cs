/*
 * Holds the shared state of a positioned item in the music universe: position, text, colors,
 * image, size and selection, with change notifications for binding. The constructor derives label
 * and point colors from one packed RGB value. VisualElementSize comes from CalcSize or from the
 * rendered VisualElement, and UpdateCanvasSizeAndPosition maps Position to canvas coordinates
 * through the parent model's ViewportRectangle. The item image is fetched on first read and
 * published through the ItemImage setter once loaded.
 */
using ManagedInterfaces;
using IxroVex.Utils;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IxroVex
{
	public class MusicUniverseBaseItem : BindableObject
	{
		private static readonly Random random = new Random();
		private static readonly ASCIIEncoding _ascii = new ASCIIEncoding();

		/// <summary>
		/// Side length for each size class, read by UpdateElementSizes overrides such as the artist
		/// item's.
		/// </summary>
		protected static readonly Dictionary<MusicUniverseItemSize, int> _sizes = new Dictionary<MusicUniverseItemSize, int>
		{
			{MusicUniverseItemSize.largest,    80},
			{MusicUniverseItemSize.large,      72},
			{MusicUniverseItemSize.medium7,    68},
			{MusicUniverseItemSize.medium6,    62},
			{MusicUniverseItemSize.medium5,    56},
			{MusicUniverseItemSize.medium4,    50},
			{MusicUniverseItemSize.medium3,    44},
			{MusicUniverseItemSize.medium2,    38},
			{MusicUniverseItemSize.medium1,    32},
			{MusicUniverseItemSize.small,      27},
			{MusicUniverseItemSize.points,     10}
		};

		public double Importance { get; set; }
		public double Visability { get; set; }

		public int Id { get; set; }
		
		/// <summary>
		/// The URL and the uid are stored as ASCII bytes, so any non-ASCII character reads back as
		/// '?'.
		/// </summary>
		private byte[] _imageUrl { get; set; }
		public string ImageUrl
		{
			get
			{
				return (_imageUrl != null) ? _ascii.GetString(_imageUrl) : null;
			}
			set
			{
				_imageUrl = (value != null) ? _ascii.GetBytes(value) : null;
			}
		}
		public int ColorLabel { get; set; }
		public int ColorPoints { get; set; }

		private double _canvasLeft = 0;
		public double CanvasLeft
		{
			get
			{
				return this._canvasLeft;
			}
			set
			{
				if (this._canvasLeft != value)
				{
					this._canvasLeft = value;
					// When a VisualElement is attached, UpdateCanvasSizeAndPosition moves it
					// directly with Canvas.SetLeft, so the notification matters only for items
					// drawn through binding.
					if (this.VisualElement == null)
					{
						base.Notify("CanvasLeft");
					}
				}
			}
		}


		private double _canvasTop = 0;
		public double CanvasTop
		{
			get
			{
				return this._canvasTop;
			}
			set
			{
				if (this._canvasTop != value)
				{
					this._canvasTop = value;
					if (this.VisualElement == null)
					{
						base.Notify("CanvasTop");
					}
				}
			}
		}

		private byte[] _uid { get; set; }
		public string UId
		{
			get
			{
				return (_uid != null) ? _ascii.GetString(_uid) : null;
			}
			set
			{
				_uid = (value != null) ? _ascii.GetBytes(value) : null;
			}
		}

		private Size _size;
		public Size VisualElementSize
		{
			get
			{
				return this._size;
			}
			set
			{
				if (this._size != value)
				{
					this._size = value;
					base.Notify("VisualElementSize");
				}
			}
		}


		public UIElement VisualElement { get; set; }
		public MusicUniverseDataModel DataModelParent { get; private set; }

		/// <summary>
		/// This is a public field, so callers may change X or Y in place. Nothing is notified, and
		/// the canvas coordinates change only on the next UpdateCanvasSizeAndPosition.
		/// </summary>
		public Point Position;

		private string _text = string.Empty;
		public string Text
		{
			get { return _text; }
			set
			{
				if (value != _text)
				{
					_text = value;
					base.Notify("Text");
				}
			}
		}

		protected bool _isItemImgLoading;
		protected ImageBrush _image;

		public virtual ImageBrush ItemImage
		{
			get
			{
				
				if (_image == null && !_isItemImgLoading && !String.IsNullOrEmpty(this.ImageUrl))
				{
					// The flag is set before the load starts so that repeated reads by bindings
					// trigger only one load. ItemImageLoaded later assigns the result through the
					// setter, which notifies.
					_isItemImgLoading = true;
					CachedImage songImage = new CachedImage(this.ImageUrl);
					CachedImageLoader.TryLoad(songImage.Path, this.ImageUrl, ItemImageLoaded);
				}
				
				return _image;
			}
			set
			{
				if (value != _image)
				{
					_image = value;
					base.Notify("ItemImage");
				}
			}
		}

		private MusicUniverseItemSize _itemSize;
		public MusicUniverseItemSize ItemSize
		{
			get
			{
				return this._itemSize;
			}
			set
			{
				if (value != this._itemSize)
				{
					this._itemSize = value;
					base.Notify("ItemSize");
				}
			}
		}

		private void ItemImageLoaded(BitmapImage bitmapImage)
		{
			ImageBrush imgBrush = new ImageBrush();
			imgBrush.ImageSource = bitmapImage;
			ItemImage = imgBrush;
		}
		
		private bool _isSlected;
		public bool IsSelected
		{
			get
			{
				return this._isSlected;
			}
			set
			{
				if (value != this._isSlected)
				{
					this._isSlected = value;
					base.Notify("IsSelected");
				}
			}
		}


		private int _ZIndex;
		public int ZIndex
		{
			get
			{
				if (this.IsSelected)
				{
					// A selected item is drawn above the others; the stored value is kept and
					// comes back once the item is deselected.
					return int.MaxValue - 1;
				}
				else
				{
					return this._ZIndex;
				}
			}
			set
			{
				if (value != this._ZIndex)
				{
					_ZIndex = value;
					base.Notify("ZIndex");
				}
			}
		}

		/// <summary>
		/// Searches depth-first in child index order. A child of type T is returned if no name is
		/// given or its Name matches; other T children are skipped without looking inside them.
		/// Children of any other type are searched recursively. Returns null for a null parent or
		/// when nothing matches.
		/// </summary>
		public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
		{
			if (parent == null)
			{
				return null;
			}
			T result = null;
			int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < childrenCount; i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				T t;
				if ((t = (child as T)) == null)
				{
					result = MusicUniverseBaseItem.FindChild<T>(child, childName);
					if (result != null)
					{
						break;
					}
				}
				else
				{
					if (!string.IsNullOrEmpty(childName))
					{
						FrameworkElement frameworkElement;
						if ((frameworkElement = (child as FrameworkElement)) == null || !(frameworkElement.Name == childName))
						{
							continue;
						}
						result = t;
						break;
					}
					result = t;
					break;
				}
			}
			return result;
		}

		public MusicUniverseBaseItem()
		{ }

		public MusicUniverseBaseItem(int itemID, string text, Point pos, double visability, double weight, string uid, int color_center, int color_edge, string imgUrl, MusicUniverseDataModel parent)
		{
			double hue, brightness, saturation;
			int labelRed, labelGreen, labelBlue;
			int pointsRed, pointsGreen, pointsBlue;

			if(color_center != 0)
			{
				// Only the hue of color_center is kept. Lightness and saturation come from the
				// parent's DebugDataModel, with separate saturations for the label and the points.
				System.Windows.Media.Color rgbColor = ColorFromHEX.Convert(color_center, 255);
				ColorFromHEX.RgbToHls(rgbColor.R, rgbColor.G, rgbColor.B, out hue, out brightness, out saturation); 

				ColorFromHEX.HlsToRgb(hue, parent.DebugDataModel.Lum, parent.DebugDataModel.SatLabel, out labelRed, out labelGreen, out labelBlue);
				ColorFromHEX.HlsToRgb(hue, parent.DebugDataModel.Lum, parent.DebugDataModel.SatPoints, out pointsRed, out pointsGreen, out pointsBlue);
			}
			else
			{
				labelRed = labelGreen = labelBlue = 0x2d;
				pointsRed = pointsGreen = pointsBlue = 0x2d;
			}
			
			// Packs the color as 0x00RRGGBB on either byte order. On little-endian the array is
			// reversed to B, G, R, 0 and read back little-endian, e.g. grey 0x2d gives 0x002D2D2D.
			byte[] colorLabelRgb = new byte[] { 0, (byte)labelRed, (byte)labelGreen, (byte)labelBlue };
			if (BitConverter.IsLittleEndian) Array.Reverse(colorLabelRgb);
			this.ColorLabel = BitConverter.ToInt32(colorLabelRgb, 0);

			byte[] colorPointsRgb = new byte[] { 0, (byte)pointsRed, (byte)pointsGreen, (byte)pointsBlue };
			if (BitConverter.IsLittleEndian) Array.Reverse(colorPointsRgb);
			this.ColorPoints = BitConverter.ToInt32(colorPointsRgb, 0);

			this.Id = itemID;
			this.Position = pos;
			this.Text = text;
			this.UId = uid;

			this.DataModelParent = parent;

			this.Importance = weight;
			this.Visability = visability;
			this.ImageUrl = imgUrl;
		}

		protected virtual void UpdateElementSizes()
		{
			if (this.VisualElement != null)
			{
				// Without a VisualElement, the size set earlier, for example by CalcSize, is kept.
				this.VisualElementSize = this.VisualElement.RenderSize;
			}
		}


		public virtual void UpdateCanvasSizeAndPosition()
		{
			this.UpdateElementSizes();
			// Position is scaled by the viewport size and offset by the viewport origin, then half
			// the element size is subtracted to centre the element there. For example, Y 0.25,
			// viewport height 400 at top 100 and element height 20 give CanvasTop 190.
			this.CanvasLeft = this.Position.X * DataModelParent.ViewportRectangle.Width + DataModelParent.ViewportRectangle.Left - this.VisualElementSize.Width / 2;
			this.CanvasTop = this.Position.Y * DataModelParent.ViewportRectangle.Height + DataModelParent.ViewportRectangle.Top - this.VisualElementSize.Height / 2;

			if (this.VisualElement != null)
			{
				Canvas.SetLeft(this.VisualElement, this.CanvasLeft);
				Canvas.SetTop(this.VisualElement, this.CanvasTop);

				this.SetVisualItemIsVisible();
				
			}
		}


		private Brush _brush;
		public Brush Brush
		{
			get
			{
				return this._brush;
			}
			set
			{
				if (this._brush != value)
				{
					this._brush = value;
					base.Notify("Brush");
				}
			}
		}

		public bool IsVisualItemVisible;

		public void CreateSmallest(double sap1, double sap2)
		{
			this.CalcSize(sap1, sap2);

			// The brush is assigned to the field directly, so no change notification is raised.
			// Freezing makes it read-only and usable from other threads.
			this._brush =	new System.Windows.Media.SolidColorBrush(
										ColorFromHEX.Convert(this.ColorPoints, 255)
										);
			this._brush.Freeze();
		}

		public virtual UIElement CreateSmallesVisual()
		{
			return null;
		}

		public virtual void SetVisualItemIsVisible()
		{
			this.IsVisualItemVisible = true;
		}

		public virtual Point GetOrigin()
		{
			// Uses the same mapping as UpdateCanvasSizeAndPosition but without the half-size
			// offset, so this is the item's centre on the canvas.
			return new Point(
				this.Position.X * DataModelParent.ViewportRectangle.Width + DataModelParent.ViewportRectangle.Left,
				this.Position.Y * DataModelParent.ViewportRectangle.Height + DataModelParent.ViewportRectangle.Top);
		}

		public void CalcSize(double sap1, double sap2)
		{
			int minSize = 3;
			int maxSize = 17;
			int Size = 5;
			if (sap1 != -1d && sap2 != -1d)
			{
				// Maps Visability linearly from the range sap2..sap1 onto 3..17, truncating toward
				// zero. For example, sap1 1, sap2 0 and Visability 0.5 give 7 + 3 = 10, while 1.2
				// gives 19, clamped to 17. A -1 in either bound keeps the default of 5.
				Size = (int)(((maxSize - minSize) * (this.Visability - sap2)) / (sap1 - sap2)) + minSize;
			}
			if (Size < minSize)
			{
				Size = minSize;
			}
			if (Size > maxSize)
			{
				Size = maxSize;
			}
			this.VisualElementSize = new Size(Size, Size);
		}
	}
}
