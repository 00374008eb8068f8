// Replaces BelsaTra.RSControls.VirtualWrapPanelWithTilesAndLines of the maker's RSControls library: the items
// panel of the tile views. It wraps its children in rows. WrapMode Uniform gives every tile the size of the
// largest one; TilesAndLines lets tiles keep their own size and puts "line" children (IsLine, or wider than the
// panel) on a row of their own. HorizontalContentAlignment places each row. While setDoNOTcomputeSizeOfItems(true)
// is in force the uniform tile size is not computed again (e.g. while a server response is being loaded).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BelsaTra.RSControls
{
    public class VirtualWrapPanelWithTilesAndLines : Panel
    {
        public enum WrapType
        {
            Uniform,
            TilesAndLines,
        }

        public static readonly DependencyProperty WrapModeProperty = DependencyProperty.Register(
            "WrapMode", typeof(WrapType), typeof(VirtualWrapPanelWithTilesAndLines),
            new FrameworkPropertyMetadata(WrapType.TilesAndLines, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public WrapType WrapMode
        {
            get { return (WrapType)GetValue(WrapModeProperty); }
            set { SetValue(WrapModeProperty, value); }
        }

        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register(
            "HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(VirtualWrapPanelWithTilesAndLines),
            new FrameworkPropertyMetadata(HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.AffectsArrange));

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        /// <summary>Marks a child that takes a whole row in TilesAndLines mode.</summary>
        public static readonly DependencyProperty IsLineProperty = DependencyProperty.RegisterAttached(
            "IsLine", typeof(bool), typeof(VirtualWrapPanelWithTilesAndLines),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static bool GetIsLine(DependencyObject obj) { return (bool)obj.GetValue(IsLineProperty); }
        public static void SetIsLine(DependencyObject obj, bool value) { obj.SetValue(IsLineProperty, value); }

        private bool doNotComputeSizeOfItems;
        private Size uniformItemSize = Size.Empty;

        /// <summary>Freezes (true) or frees (false) the uniform tile size; the reason is only for the log.</summary>
        public void setDoNOTcomputeSizeOfItems(bool doNotCompute, string reason)
        {
            System.Diagnostics.Trace.WriteLine("VirtualWrapPanelWithTilesAndLines: doNotComputeSizeOfItems=" + doNotCompute + " (" + reason + ")");
            doNotComputeSizeOfItems = doNotCompute;
            if (!doNotCompute)
            {
                uniformItemSize = Size.Empty;
                InvalidateMeasure();
            }
        }

        private struct Row
        {
            public List<UIElement> Items;
            public double Width;
            public double Height;
        }

        private List<Row> rows = new List<Row>();

        private bool IsLine(UIElement child, double availableWidth)
        {
            return WrapMode == WrapType.TilesAndLines
                && (GetIsLine(child) || child.DesiredSize.Width >= availableWidth);
        }

        private Size ItemSize(UIElement child)
        {
            return WrapMode == WrapType.Uniform ? uniformItemSize : child.DesiredSize;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = double.IsInfinity(availableSize.Width) ? double.MaxValue : availableSize.Width;
            var unconstrained = new Size(double.PositiveInfinity, double.PositiveInfinity);
            foreach (UIElement child in InternalChildren)
            {
                if (child == null) continue;
                child.Measure(GetIsLine(child) ? new Size(availableSize.Width, double.PositiveInfinity) : unconstrained);
            }

            if (WrapMode == WrapType.Uniform && (!doNotComputeSizeOfItems || uniformItemSize.IsEmpty))
            {
                double w = 0, h = 0;
                foreach (UIElement child in InternalChildren)
                {
                    if (child == null) continue;
                    w = Math.Max(w, child.DesiredSize.Width);
                    h = Math.Max(h, child.DesiredSize.Height);
                }
                uniformItemSize = new Size(w, h);
            }

            rows = BuildRows(width);
            double totalHeight = 0, maxWidth = 0;
            foreach (var row in rows)
            {
                totalHeight += row.Height;
                maxWidth = Math.Max(maxWidth, row.Width);
            }
            return new Size(double.IsInfinity(availableSize.Width) ? maxWidth : Math.Min(maxWidth, availableSize.Width), totalHeight);
        }

        private List<Row> BuildRows(double width)
        {
            var result = new List<Row>();
            var current = new Row { Items = new List<UIElement>() };
            foreach (UIElement child in InternalChildren)
            {
                if (child == null) continue;
                Size size = ItemSize(child);
                if (IsLine(child, width))
                {
                    if (current.Items.Count > 0)
                        result.Add(current);
                    result.Add(new Row { Items = new List<UIElement> { child }, Width = Math.Min(width, child.DesiredSize.Width), Height = child.DesiredSize.Height });
                    current = new Row { Items = new List<UIElement>() };
                    continue;
                }
                if (current.Items.Count > 0 && current.Width + size.Width > width)
                {
                    result.Add(current);
                    current = new Row { Items = new List<UIElement>() };
                }
                current.Items.Add(child);
                current.Width += size.Width;
                current.Height = Math.Max(current.Height, size.Height);
            }
            if (current.Items.Count > 0)
                result.Add(current);
            return result;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            rows = BuildRows(finalSize.Width);
            double y = 0;
            foreach (var row in rows)
            {
                bool lineRow = row.Items.Count == 1 && IsLine(row.Items[0], finalSize.Width);
                if (lineRow)
                {
                    row.Items[0].Arrange(new Rect(0, y, finalSize.Width, row.Height));
                }
                else
                {
                    double x;
                    switch (HorizontalContentAlignment)
                    {
                        case HorizontalAlignment.Center: x = Math.Max(0, (finalSize.Width - row.Width) / 2); break;
                        case HorizontalAlignment.Right: x = Math.Max(0, finalSize.Width - row.Width); break;
                        default: x = 0; break;
                    }
                    foreach (var child in row.Items)
                    {
                        Size size = ItemSize(child);
                        child.Arrange(new Rect(x, y, size.Width, row.Height));
                        x += size.Width;
                    }
                }
                y += row.Height;
            }
            return finalSize;
        }
    }
}
