using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;

namespace WPFCommonControls
{
    /// <summary>
    /// Bitmap work for the eyedropper's magnifier.
    /// </summary>
    public static class ImageTools
    {
        /// <summary>
        /// The part of the image inside the area; where the area crosses the image's edge, the pixels
        /// stay transparent.
        /// </summary>
        public static Bitmap CropImage(Bitmap image, Rect area)
        {
            var cropped = new Bitmap((int)area.Width, (int)area.Height);
            using (var graphics = Graphics.FromImage(cropped))
            {
                graphics.DrawImage(image, new Rectangle(-(int)area.X, -(int)area.Y, image.Width, image.Height));
            }
            return cropped;
        }

        public static Bitmap ResizeImage(Image image, int width, int height, InterpolationMode interpolationMode)
        {
            var resized = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(resized))
            {
                graphics.InterpolationMode = interpolationMode;
                // Half-pixel offsets keep nearest-neighbour blocks aligned with the edges.
                graphics.PixelOffsetMode = PixelOffsetMode.Half;
                graphics.DrawImage(image, new Rectangle(0, 0, width, height));
            }
            return resized;
        }

        /// <summary>
        /// Draws grid lines every spacing pixels onto a copy of the image; with highlightCenter the
        /// middle cell, the pixel being picked, is outlined in black.
        /// </summary>
        public static Bitmap DrawGridOnImage(Image image, int spacing, Color color, bool highlightCenter)
        {
            var grid = new Bitmap(image);
            using (var graphics = Graphics.FromImage(grid))
            using (var pen = new Pen(color))
            {
                for (int x = spacing; x < grid.Width; x += spacing)
                    graphics.DrawLine(pen, x, 0, x, grid.Height);
                for (int y = spacing; y < grid.Height; y += spacing)
                    graphics.DrawLine(pen, 0, y, grid.Width, y);
                if (highlightCenter)
                {
                    int cellX = grid.Width / 2 / spacing * spacing, cellY = grid.Height / 2 / spacing * spacing;
                    graphics.DrawRectangle(Pens.Black, cellX, cellY, spacing, spacing);
                }
            }
            return grid;
        }
    }
}
