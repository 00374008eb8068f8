/*
 * Holds the crop state of a video editor: the source frame size, the crop rectangle in frame
 * units, a scaled copy of it, and aspect-ratio presets built from the frame size. Setting
 * OriginalSize rebuilds the presets and resets the crop to the full frame. Each crop change is
 * rounded and clamped to the frame, then matched against the presets. A preset whose corners lie
 * within one unit is selected; otherwise the Custom preset takes the rectangle. Selecting a preset
 * writes its bounds back to CropRect, and each of the two setters returns early on an unchanged
 * value, which ends the round trip between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ManagedInterfaces;

namespace IxroVex.VideoEditor
{
    public class VideoCropperVm : BindableObject
    {
        private readonly VideoEditorVm videoEditorVm;
        /// <summary>
        /// Starts as Size.Empty until OriginalSize is first set, and VisibleRect checks for that
        /// state.
        /// </summary>
        private Size originalSize = Size.Empty;
        private bool isCropping;
        private Size currentSize;
        private Size videoSizeInPixels;
        private Rect cropRect;
        private bool isMirrorEnabled = true;
        private bool keepAspectRatio;
        /// <summary>
        /// Rebuilt whenever OriginalSize changes; its Custom entry is where the CropRect setter
        /// stores rectangles that match no preset.
        /// </summary>
        private List<AspectRatioInfo> allAspectRatios = new List<AspectRatioInfo>();
        private AspectRatioInfo selectedAspectRatio;
        private AspectRatioInfo selectedSecondaryAspectRatio;

        public VideoCropperVm(VideoEditorVm videoEditorVm)
        {
            this.videoEditorVm = videoEditorVm;
            ResetCommand = new RelayCommand(OnReset);
        }

        public bool IsCropping
        {
            get => isCropping;
            set
            {
                // Toggling crop mode changes which rectangle is shown, so ThumbnailAspectRatio and
                // VisibleRect are raised again, along with the editor's
                // NotifyPixelRelatedProperties.
                if (SetAndNotify(ref isCropping, value))
                {
                    this.videoEditorVm.NotifyPixelRelatedProperties();
                    Notify(nameof(ThumbnailAspectRatio));
                    Notify(nameof(VisibleRect));
                }
            }
        }

        public Size OriginalSize
        {
            get => originalSize;
            set
            {
                // A zero width or height is stored as a 0x0 size, so the presets and the crop
                // rect computed from it stay finite.
                if (value.Width == 0 || value.Height == 0)
                    value = new Size();

                if (SetAndNotify(ref originalSize, value))
                {
                    // Order matters here: the CropRect setter picks the first preset within
                    // tolerance, so Auto wins over any Main preset whose bounds also span the full
                    // frame.
                    allAspectRatios = new List<AspectRatioInfo>
                    {
                        AspectRatioInfo.Create(AspectRatioType.Auto, 0, 0, this),
                        AspectRatioInfo.Create(AspectRatioType.Main, 16, 9, this), //http://en.wikipedia.org/wiki/Widescreen
                        AspectRatioInfo.Create(AspectRatioType.Main, 21, 9, this),
                        AspectRatioInfo.Create(AspectRatioType.Main, 4, 3, this),
                        AspectRatioInfo.Create(AspectRatioType.Secondary, 5, 3, this),
                        AspectRatioInfo.Create(AspectRatioType.Secondary, 2, 1, this),
                        AspectRatioInfo.Create(AspectRatioType.Secondary, 16, 10, this),
                        AspectRatioInfo.Create(AspectRatioType.Secondary, 12, 5, this),
                        AspectRatioInfo.Create(AspectRatioType.Secondary, 37, 20, this),
                        AspectRatioInfo.Create(AspectRatioType.Secondary, 43, 18, this),
                        AspectRatioInfo.Create(AspectRatioType.Custom, 0, 0, this),
                    };

                    Notify(nameof(ScreenPixelsPerVideoPixel));
                    Notify(nameof(MainAspectRatios));
                    Notify(nameof(SecondaryAspectRatios));

                    // Resets the crop to the full frame. The CropRect setter then selects the
                    // matching preset, which is Auto, since its bounds are the full frame.
                    CropRect = new Rect(new Point(), value);
                }
            }
        }

        public Size CurrentSize
        {
            get => currentSize;
            set => SetAndNotify(ref currentSize, value);
        }

        public Size VideoSizeInPixels
        {
            get => videoSizeInPixels;
            set
            {
                if (SetAndNotify(ref videoSizeInPixels, value))
                {
                    Notify(nameof(ScreenPixelsPerVideoPixel));
                    Notify(nameof(CropRectInPixels));
                }
            }
        }

        public Rect CropRect
        {
            get => cropRect;

            set
            {
                // Each edge is rounded with Math.Round, which sends halves to the even neighbour,
                // and then clamped to the frame. On a 1920×1080 frame, (-3.4, 10.6, 2000×500)
                // gives left 0, top 11, right 1920 and bottom 511, which makes (0, 11, 1920×500).
                var left = Math.Max(0, Math.Round(value.Left));
                var right = Math.Min(OriginalSize.Width, Math.Round(value.Right));
                var top = Math.Max(0, Math.Round(value.Top));
                var bottom = Math.Min(OriginalSize.Height, Math.Round(value.Bottom));

                value = new Rect(left, top, right - left, bottom - top);

                // Everything below runs only when the rounded rectangle differs from the stored
                // one, and that check ends the loop with SelectedAspectRatio.
                if (SetAndNotify(ref cropRect, value))
                {
                    Notify(nameof(CropRectInPixels));
                    Notify(nameof(ThumbnailAspectRatio));
                    Notify(nameof(VisibleRect));
                    Notify(nameof(CanReset));
                    Notify(nameof(CanCrop));

                    videoEditorVm.Notify(nameof(videoEditorVm.ReencodeWholeVideo));
                    videoEditorVm.Notify(nameof(videoEditorVm.CanApply));

                    // A preset matches when both its top-left and its bottom-right corners are
                    // less than one unit away. A rectangle dragged near a preset therefore takes
                    // that preset's exact bounds through the SelectedAspectRatio setter.
                    var ar = allAspectRatios.FirstOrDefault(a => (a.Bounds.TopLeft - value.TopLeft).Length < 1 && (a.Bounds.BottomRight - value.BottomRight).Length < 1);

                    if (ar != null)
                        SelectedAspectRatio = ar;

                    else
                    {
                        // The unmatched rectangle becomes the Custom preset's bounds, so selecting
                        // Custom writes back the same rectangle and the CropRect setter returns
                        // without a change.
                        var customAr = allAspectRatios.First(a => a.Type == AspectRatioType.Custom);
                        customAr.Bounds = value;
                        SelectedAspectRatio = customAr;
                    }
                }
            }
        }

        public Rect CropRectInPixels
        {
            // Every component is scaled by ScreenPixelsPerVideoPixel, which uses widths only. With
            // a 960-wide video and a 1920-wide frame the factor is 0.5, so (240, 0, 1440×1080)
            // becomes (120, 0, 720×540). The setter divides by the same factor and then goes
            // through the rounding and clamping of CropRect.
            get => new Rect(cropRect.X * ScreenPixelsPerVideoPixel, cropRect.Y * ScreenPixelsPerVideoPixel, cropRect.Width * ScreenPixelsPerVideoPixel, cropRect.Height * ScreenPixelsPerVideoPixel);
            set => CropRect = new Rect(value.X / this.ScreenPixelsPerVideoPixel, value.Y / this.ScreenPixelsPerVideoPixel, value.Width / this.ScreenPixelsPerVideoPixel, value.Height / this.ScreenPixelsPerVideoPixel);
        }

        public double ThumbnailAspectRatio
        {
            get
            {
                // While cropping, the thumbnail uses the whole frame; otherwise it uses only the
                // crop. A zero height yields 0 rather than a division.
                var shownSize = isCropping ? originalSize : this.cropRect.Size;
                return shownSize.Height > 0 ? shownSize.Width / shownSize.Height : 0;
            }
        }

        public Rect VisibleRect => (isCropping || originalSize.IsEmpty) ? new Rect(new Point(), originalSize) : cropRect;

        public bool IsMirrorEnabled
        {
            get => isMirrorEnabled;
            set => SetAndNotify(ref isMirrorEnabled, value);
        }

        public bool KeepAspectRatio
        {
            get => keepAspectRatio;
            set => SetAndNotify(ref keepAspectRatio, value);
        }

        /// <summary>
        /// Both lists are built anew on each read, and the OriginalSize setter raises their change
        /// notices after rebuilding the presets.
        /// </summary>
        public List<AspectRatioInfo> MainAspectRatios => allAspectRatios.Where(a => a.Type == AspectRatioType.Auto || a.Type == AspectRatioType.Main || a.Type == AspectRatioType.Custom).ToList();

        public List<AspectRatioInfo> SecondaryAspectRatios => allAspectRatios.Where(a => a.Type == AspectRatioType.Secondary).ToList();

        public AspectRatioInfo SelectedAspectRatio
        {
            get => selectedAspectRatio;
            set
            {
                // This early return ends the round trip. The new preset is stored before CropRect
                // is written, so when the CropRect setter's match comes back here it finds the
                // same value and stops.
                if (selectedAspectRatio == value)
                    return;

                if (selectedAspectRatio != null)
                    selectedAspectRatio.IsSelected = false;

                selectedAspectRatio = value;

                if (selectedAspectRatio != null)
                    selectedAspectRatio.IsSelected = true;

                if (value != null)
                    CropRect = value.Bounds;

                Notify(nameof(SelectedAspectRatio));

                // A Secondary preset is mirrored into SelectedSecondaryAspectRatio, and any other
                // choice clears it.
                if (value?.Type == AspectRatioType.Secondary)
                    SelectedSecondaryAspectRatio = value;
                else
                    SelectedSecondaryAspectRatio = null;
            }
        }

        public AspectRatioInfo SelectedSecondaryAspectRatio
        {
            get => selectedSecondaryAspectRatio;
            set => SetAndNotify(ref selectedSecondaryAspectRatio, value);
        }

        public double ScreenPixelsPerVideoPixel
        {
            get
            {
                // Returns 0 while the frame has no width; otherwise it is the video's width
                // divided by the frame's width.
                if (originalSize.Width <= 0)
                    return 0;
                return videoSizeInPixels.Width / originalSize.Width;
            }
        }

        public bool CanCrop => cropRect.Size != originalSize && cropRect.Width > 0 && cropRect.Height > 0;

        public ICommand ResetCommand { get; }
        /// <summary>
        /// Comparing sizes is enough, because a clamped crop can only match the frame size when it
        /// starts at the origin.
        /// </summary>
        public bool CanReset => CropRect.Size != originalSize;

        private void OnReset()
        {
            CropRect = new Rect(new Point(), originalSize);
        }

        internal Point SnapToPixel(Point point)
        {
            // Math.Round sends halves to the even neighbour, so (2.5, 3.5) becomes (2, 4).
            return new Point(Math.Round(point.X), Math.Round(point.Y));
        }

        public class AspectRatioInfo : BindableObject
        {
            private Rect bounds;
            private bool isSelected;

            public AspectRatioInfo(AspectRatioType type)
            {
                this.Type = type;

                // This command only sets the flag. Create replaces it with one that selects
                // through the view model, which also moves the crop.
                SelectCommand = new RelayCommand(() => IsSelected = true);
            }

            public AspectRatioType Type { get; }

            public Size Size { get; private set; }

            public Rect Bounds
            {
                get => bounds;
                set => SetAndNotify(ref bounds, value, nameof(Bounds), nameof(Value), nameof(IsValid));
            }

            public bool IsDefined => Size != Size.Empty;

            public bool IsValid => Bounds.Height > 0 && Bounds.Width > 0;

            public double Value
            {
                get
                {
                    if (!IsValid)
                        return 0;
                    return Bounds.Width / Bounds.Height;
                }
            }

            public bool IsSelected
            {
                get => isSelected;
                set => SetAndNotify(ref isSelected, value);
            }

            public ICommand SelectCommand { get; private set; }

            public static AspectRatioInfo Create(AspectRatioType type, int width, int height, VideoCropperVm vm)
            {
                var ar = new AspectRatioInfo(type)
                {
                    Size = new Size(width, height)
                };

                ar.SelectCommand = new RelayCommand(() => vm.SelectedAspectRatio = ar);

                // Auto and Custom are created with 0,0. Auto covers the whole frame; Custom
                // receives its bounds later from the CropRect setter.
                if (type == AspectRatioType.Auto)
                    ar.Bounds = new Rect(new Point(), vm.originalSize);
                if (width > 0 && height > 0)
                {
                    // Fits the ratio inside the frame and centres it, truncating to whole units.
                    // On 1920×1080, 4:3 needs a width of 1440, which fits, so the bounds are (240,
                    // 0, 1440×1080). 21:9 would need a width of 2520, so the height becomes
                    // (int)822.857 = 822 and the bounds are (0, 129, 1920×822).
                    var ratio = width / (double)height;
                    var originalSize = vm.originalSize;

                    var arWidth = (int)(originalSize.Height * ratio);
                    var arHeight = (int)(originalSize.Width / ratio);

                    ar.Bounds = arWidth < originalSize.Width ? new Rect((originalSize.Width - arWidth) / 2, 0, arWidth, originalSize.Height) : new Rect(0, (originalSize.Height - arHeight) / 2, originalSize.Width, arHeight);
                }
                return ar;
            }
        }

        public enum AspectRatioType
        {
            Auto,
            Main,
            Secondary,
            Custom
        }
    }
}
