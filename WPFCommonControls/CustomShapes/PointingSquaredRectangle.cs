using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WPFCommonControls.CustomShapes
{
    /// <summary>
    /// The edge of a PointingSquaredRectangle that carries its pointer.
    /// </summary>
    public enum Position
    {
        Top,
        Bottom
    }

    /// <summary>
    /// A rectangle with a small triangular pointer in the middle of its top or bottom edge, such as a
    /// callout pointing at the element it belongs to.
    /// </summary>
    public class PointingSquaredRectangle : Shape
    {
        public static readonly DependencyProperty PointPositionProperty = DependencyProperty.Register(
            "PointPosition", typeof(Position), typeof(PointingSquaredRectangle),
            new FrameworkPropertyMetadata(Position.Top, FrameworkPropertyMetadataOptions.AffectsRender));

        public Position PointPosition
        {
            get { return (Position)GetValue(PointPositionProperty); }
            set { SetValue(PointPositionProperty, value); }
        }

        private const double PointerSize = 8;

        /// <summary>
        /// The shape takes the size its container gives it; it asks only for room for the pointer.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(2 * PointerSize, 2 * PointerSize);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double width = RenderSize.Width, height = RenderSize.Height, pointer = PointerSize, middle = width / 2;
                // The rectangle leaves the pointer's height free on the pointing edge.
                double top = PointPosition == Position.Top ? pointer : 0;
                double bottom = PointPosition == Position.Bottom ? height - pointer : height;
                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    context.BeginFigure(new Point(0, top), true, true);
                    if (PointPosition == Position.Top)
                    {
                        context.LineTo(new Point(middle - pointer, top), true, false);
                        context.LineTo(new Point(middle, 0), true, false);
                        context.LineTo(new Point(middle + pointer, top), true, false);
                    }
                    context.LineTo(new Point(width, top), true, false);
                    context.LineTo(new Point(width, bottom), true, false);
                    if (PointPosition == Position.Bottom)
                    {
                        context.LineTo(new Point(middle + pointer, bottom), true, false);
                        context.LineTo(new Point(middle, height), true, false);
                        context.LineTo(new Point(middle - pointer, bottom), true, false);
                    }
                    context.LineTo(new Point(0, bottom), true, false);
                }
                geometry.Freeze();
                return geometry;
            }
        }
    }
}
