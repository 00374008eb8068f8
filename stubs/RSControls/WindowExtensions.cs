// Replaces the window placement extension methods of the maker's RSControls library (BelsaTra.RSControls):
// Rect.ZoomRect (a stored, unzoomed window rectangle to the zoomed one and back) and Window.SetWindowPosition
// (places a window on the given rectangle, kept on the screen).
using System;
using System.Windows;

namespace BelsaTra.RSControls
{
    public static class WindowExtensions
    {
        /// <summary>
        /// The rectangle with its size multiplied by the zoom factor (or divided, with unzoom); the position stays.
        /// An empty rectangle stays empty.
        /// </summary>
        public static Rect ZoomRect(this Rect rect, double zoomFactor, bool unzoom)
        {
            if (rect.IsEmpty || zoomFactor <= 0)
                return rect;
            double f = unzoom ? 1.0 / zoomFactor : zoomFactor;
            return new Rect(rect.X, rect.Y, rect.Width * f, rect.Height * f);
        }

        /// <summary>
        /// Moves and sizes the window to the rectangle (at least the window's minimum size), moved back onto the
        /// virtual screen when it would lie outside it. An empty rectangle changes nothing.
        /// </summary>
        public static void SetWindowPosition(this Window window, Rect rect)
        {
            if (window == null || rect.IsEmpty)
                return;
            double width = Math.Max(rect.Width, window.MinWidth);
            double height = Math.Max(rect.Height, window.MinHeight);
            double screenLeft = SystemParameters.VirtualScreenLeft;
            double screenTop = SystemParameters.VirtualScreenTop;
            double screenWidth = SystemParameters.VirtualScreenWidth;
            double screenHeight = SystemParameters.VirtualScreenHeight;
            if (screenWidth > 0 && screenHeight > 0)
            {
                width = Math.Min(width, screenWidth);
                height = Math.Min(height, screenHeight);
                rect.X = Math.Max(screenLeft, Math.Min(rect.X, screenLeft + screenWidth - width));
                rect.Y = Math.Max(screenTop, Math.Min(rect.Y, screenTop + screenHeight - height));
            }
            if (window.WindowState != WindowState.Normal)
                window.WindowState = WindowState.Normal;
            window.Left = rect.X;
            window.Top = rect.Y;
            window.Width = width;
            window.Height = height;
        }
    }
}
