using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace WPFCommonControls.AttachedBehaviors
{
    /// <summary>
    /// Drags the ancestor Window from this element, double click toggles maximised, and dragging
    /// down from a maximised window restores it under the cursor.
    /// </summary>
    public class WindowMover : Behavior<FrameworkElement>
    {
        private FrameworkElement _attachedElement;
        private Window _window;
        private Point _mouseDownPosition;

        protected override void OnAttached()
        {
            _attachedElement = AssociatedObject;
            _attachedElement.Loaded += _attachedElement_Loaded;
            _attachedElement.PreviewMouseLeftButtonDown += _attachedElement_PreviewMouseLeftButtonDown;
            _attachedElement.MouseMove += _attachedElement_MouseMove;
        }
        
        void _attachedElement_Loaded(object sender, RoutedEventArgs e)
        {
            // The Window is resolved once on load; before that, all mouse handlers return early.
            _window = _attachedElement.FindVisualAncestor<Window>();
        }
        
        void _attachedElement_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_window == null) return;
            
            // Save initial mouse position
            _mouseDownPosition = NativeMethods.GetMousePosition();
            
            // Ignore mouse move when window is maximized, only allow double click to trigger maximize -> restore
            if (_window.WindowState == WindowState.Normal)
                _window.DragMove();

            // Only resizable windows toggle, matching the edge handles that refuse to resize
            // otherwise.
            if (e.ClickCount == 2)
            {
                // Maximize -> Restore
                if (_window.ResizeMode == ResizeMode.CanResize || _window.ResizeMode == ResizeMode.CanResizeWithGrip)
                    _window.ToggleMaximized();
            }
        }

        void _attachedElement_MouseMove(object sender, MouseEventArgs e)
        {
            if (_window == null) return;
            if (Mouse.LeftButton != MouseButtonState.Pressed) return;
            if (_window.WindowState != WindowState.Maximized) return;
            
            // Only allow control to take over once user has moved at least 5 pixel
            var position = NativeMethods.GetMousePosition();
            var deltaY = position.Y - _mouseDownPosition.Y;
            // Only downward movement counts; moving up or sideways never restores the window.
            if (deltaY < 5) return;
            
            // Get current screen
            var screen = System.Windows.Forms.Screen.FromPoint(position.ConvertToDrawingPoint());
            
            // Calculate new position
            // Restore width and height shortly before it is maximized, so we can
            // re-calculate exact restore ratios.
            var restoreWidth = Math.Max(_window.MinWidth, _window.RestoreBounds.Width);
            var restoreHeight = Math.Max(_window.MinHeight, _window.RestoreBounds.Height);
            
            // Keeps the cursor at the same relative spot of the restored window; e.g. cursor 960
            // px into a 1920 px screen with restore width 800 puts it 400 px from the new left
            // edge.
            var windowPosition = _window.PointFromScreen(position);
            
            var percentWidth = windowPosition.X / screen.Bounds.Width;
            var adjustedLeft = restoreWidth * percentWidth;
            
            var percentHeight = windowPosition.Y / screen.Bounds.Height;
            var adjustedTop = restoreHeight * percentHeight;

            var newWindowPositionX = position.X - adjustedLeft;
            var newWindowPositionY = position.Y - adjustedTop;

            // Restore and re-position (ignoring the Maximizes top margin)
            _window.WindowState = WindowState.Normal;
            // The window must be Normal before DragMove, which the button-down handler skips while
            // maximised.
            NativeMethods.MoveWindow(_window, newWindowPositionX, newWindowPositionY, restoreWidth, restoreHeight);
            _window.DragMove();
        }
    }
}
