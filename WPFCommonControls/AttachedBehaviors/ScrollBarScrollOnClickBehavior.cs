using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace WPFCommonControls.AttachedBehaviors
{
    /// <summary>
    /// Need to add reference to System.Windows.Interactivity to use this class
    /// The standard ScrollBar does not handle that scrolling far beyond the content scrolls the whole content 
    /// This class will overwrite that behavior so that the ScrollBar only is as far down as content scrolled
    /// </summary>
    internal class ScrollBarScrollOnClickBehavior : Behavior<ScrollBar>
    {
        private ScrollBar _attachedBar;

        protected override void OnAttached()
        {
            _attachedBar = AssociatedObject;
            _attachedBar.PreviewMouseLeftButtonDown += OnAttachedBarMouseLeftButtonDown;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            _attachedBar.PreviewMouseLeftButtonDown -= OnAttachedBarMouseLeftButtonDown;
            base.OnDetaching();
        }

        /// <summary>
        /// Runs in the preview phase, before the bar's own handling. Clicks off the thumb page one
        /// step toward the click, however far away the click is.
        /// </summary>
        private void OnAttachedBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var track = _attachedBar.FindChildInVisualTree<Track>();
            if( track == null)
                return;

            var thumb = track.Thumb;
            if( thumb == null)
                return;

            // A press on the thumb is left for the normal drag.
            if (thumb.IsMouseOver)
            {
                return;
            }

            var parentScrollViewer = _attachedBar.FindVisualAncestor<ScrollViewer>();
            if (parentScrollViewer == null)
            {
                return;
            }

            // Measured against the ScrollViewer rather than the bar, so the ratio assumes the bar
            // spans the viewer.
            Point currentClickPosition = e.GetPosition(parentScrollViewer);

            if (_attachedBar.Orientation == Orientation.Vertical)
            {
                // Maps the click fraction onto the content. A click at 300 of 600 with extent 2000
                // gives 1000; with offset 400 that pages down.
                double ratio = currentClickPosition.Y / parentScrollViewer.ActualHeight;
                double newVal = ratio * parentScrollViewer.ExtentHeight;

                // A value equal to the offset pages up.
                if (newVal > parentScrollViewer.VerticalOffset)
                {
                    parentScrollViewer.PageDown();
                } 
                else
                {
                    parentScrollViewer.PageUp();
                }
            }
            else
            {
                double ratio = currentClickPosition.X / parentScrollViewer.ActualWidth;
                double newVal = ratio * parentScrollViewer.ExtentWidth;

                if (newVal > parentScrollViewer.HorizontalOffset)
                {
                    parentScrollViewer.PageRight();
                }
                else
                {
                    parentScrollViewer.PageLeft();
                }
            }

            // Handled, so the bar's own track buttons do not page a second time.
            e.Handled = true;
        }
    }
}
