using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WPFCommonControls
{
    public static class Extensions
    {
        /// <summary>
        /// The image as a frozen WPF image source, e.g. a GDI+ bitmap shown in an Image element.
        /// </summary>
        public static ImageSource ConvertToImageSource(this Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                var source = new BitmapImage();
                source.BeginInit();
                source.CacheOption = BitmapCacheOption.OnLoad;
                source.StreamSource = stream;
                source.EndInit();
                source.Freeze();
                return source;
            }
        }

        public static System.Windows.Media.Color ConvertToMediaColor(this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static System.Drawing.Point ConvertToDrawingPoint(this System.Windows.Point point)
        {
            return new System.Drawing.Point((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// The nearest ancestor of type T, going up the visual tree and, where it ends (in a popup),
        /// on through the logical tree; null when there is none.
        /// </summary>
        public static T FindVisualAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            do
            {
                element = (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
            } while (element != null && !(element is T));
            return (T)element;
        }

        /// <summary>
        /// The first descendant of type T in the visual tree, searched depth first; null when there is none.
        /// </summary>
        public static T FindChildInVisualTree<T>(this DependencyObject element) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var found = child as T ?? child.FindChildInVisualTree<T>();
                if (found != null)
                    return found;
            }
            return null;
        }

        public static void ToggleMaximized(this Window window)
        {
            window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// How many digits the number has after the decimal point, culture-invariant: 0.25 has 2, 1.0 has 0.
        /// </summary>
        public static int NumberOfDecimalPlaces(this double value)
        {
            string text = ((decimal)value).ToString(CultureInfo.InvariantCulture);
            int point = text.IndexOf('.');
            return point < 0 ? 0 : text.TrimEnd('0').Length - point - 1;
        }
    }
}
