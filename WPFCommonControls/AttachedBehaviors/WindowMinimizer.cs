/*
 * Minimizes the window that holds the attached button when the button is clicked, by searching up
 * from the button for its nearest Window ancestor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace WPFCommonControls.AttachedBehaviors
{
    public class WindowMinimizer : Behavior<Button>
    {
        private Button _attachedElement;

        protected override void OnAttached()
        {
            _attachedElement = AssociatedObject;
            _attachedElement.Click += _attachedElement_Click;
        }
        
        void _attachedElement_Click(object sender, RoutedEventArgs e)
        {
            var window = _attachedElement.FindVisualAncestor<Window>();
            // With no Window ancestor, the click is ignored.
            if (window == null) return;

            window.WindowState = WindowState.Minimized;
        }
    }
}
