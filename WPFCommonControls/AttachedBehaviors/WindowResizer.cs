/*
 * Resizes the containing window while the attached thumb is dragged, with Direction choosing which
 * edges move. Each DragDelta looks up the window again, computes new bounds from its current size,
 * and sets position and size in one MoveWindow call.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;

namespace WPFCommonControls.AttachedBehaviors
{
    public class WindowResizer : Behavior<Thumb>
    {
        /// <summary>
        /// Defaults to Top, so a resizer with no Direction set drags the top edge.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(Direction), typeof(WindowResizer), 
            new PropertyMetadata(Direction.Top));
        
        private Thumb _attachedElement;
        
        public Direction Direction
        {
            get { return (Direction)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }
        
        protected override void OnAttached()
        {
            _attachedElement = AssociatedObject;
            _attachedElement.DragDelta += _attachedElement_DragDelta;
        }
        
        void _attachedElement_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var window = _attachedElement.FindVisualAncestor<Window>();
            if (window == null) return; 
            // Windows whose ResizeMode is NoResize or CanMinimize ignore the drag.
            if (window.ResizeMode != ResizeMode.CanResize && window.ResizeMode != ResizeMode.CanResizeWithGrip) return;
            
            var top = window.Top;
            var left = window.Left;
            var width = window.Width;
            var height = window.Height;

            double delta;
            switch (Direction)
            {
                case Direction.TopLeft:
                case Direction.Top:
                case Direction.TopRight:
                    // Height is clamped to MinHeight and top moves by the height actually removed,
                    // keeping the bottom edge fixed: Height 300, MinHeight 250, VerticalChange 80
                    // gives height 250, delta 50, so top moves down 50, not 80.
                    height = Math.Max(window.MinHeight, window.Height - e.VerticalChange);
                    delta = (window.Height - height);
                    top = window.Top + delta;
                    break;
                case Direction.BottomLeft:
                case Direction.Bottom:
                case Direction.BottomRight:
                    // For the bottom edge only height changes, still clamped to MinHeight; top
                    // stays.
                    height = Math.Max(window.MinHeight, window.Height + e.VerticalChange);
                    break;
            }

            // Runs separately from the vertical switch, so corner directions change both axes,
            // while Top and Bottom match no case and keep the width.
            switch (Direction)
            {
                case Direction.TopLeft:
                case Direction.Left:
                case Direction.BottomLeft:
                    // Same clamping as the top edge: left shifts only by the width actually
                    // changed, keeping the right edge fixed.
                    width = Math.Max(window.MinWidth, window.Width - e.HorizontalChange);
                    delta = window.Width - width;
                    left = window.Left + delta;
                    break;
                case Direction.TopRight:
                case Direction.Right:
                case Direction.BottomRight:
                    width = Math.Max(window.MinWidth, window.Width + e.HorizontalChange);
                    break;
            }
            
            NativeMethods.MoveWindow(window, left, top, width, height);
        }
    }
}
