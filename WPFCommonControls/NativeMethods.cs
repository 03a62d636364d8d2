using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using WPFCommonControls.AttachedBehaviors;
using Point = System.Windows.Point;

namespace WPFCommonControls
{
    /// <summary>
    /// The cursor, screen capture and window placement, through user32 and GDI+.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll", EntryPoint = "MoveWindow")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool MoveNativeWindow(IntPtr window, int x, int y, int width, int height, [MarshalAs(UnmanagedType.Bool)] bool repaint);

        /// <summary>
        /// The cursor position in screen pixels.
        /// </summary>
        public static Point GetMousePosition()
        {
            POINT point;
            GetCursorPos(out point);
            return new Point(point.x, point.y);
        }

        /// <summary>
        /// The cursor position in the coordinates of the given visual.
        /// </summary>
        public static Point GetMousePosition(Visual relativeTo)
        {
            return relativeTo.PointFromScreen(GetMousePosition());
        }

        /// <summary>
        /// A copy of the given screen area, in screen pixels.
        /// </summary>
        public static Bitmap GetBitmapFromScreen(Rect area)
        {
            var bitmap = new Bitmap((int)area.Width, (int)area.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen((int)area.Left, (int)area.Top, 0, 0, bitmap.Size);
            }
            return bitmap;
        }

        /// <summary>
        /// The colour of the bitmap's pixel at the given position, clamped to the bitmap.
        /// </summary>
        public static System.Windows.Media.Color GetColorOfBitmapAt(Bitmap bitmap, Point position)
        {
            int x = Math.Min(bitmap.Width - 1, Math.Max(0, (int)position.X));
            int y = Math.Min(bitmap.Height - 1, Math.Max(0, (int)position.Y));
            return bitmap.GetPixel(x, y).ConvertToMediaColor();
        }

        /// <summary>
        /// Places and sizes the window in one step; the bounds are in device-independent units.
        /// </summary>
        public static void MoveWindow(Window window, double left, double top, double width, double height)
        {
            var source = PresentationSource.FromVisual(window);
            Matrix toDevice = source != null ? source.CompositionTarget.TransformToDevice : Matrix.Identity;
            MoveNativeWindow(new WindowInteropHelper(window).Handle, (int)(left * toDevice.M11), (int)(top * toDevice.M22),
                             (int)(width * toDevice.M11), (int)(height * toDevice.M22), true);
        }
    }
}
