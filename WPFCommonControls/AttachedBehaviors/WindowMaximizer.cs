/*
 * On a click of the attached button, finds the nearest Window above the button and calls
 * ToggleMaximized on it; a button with no Window ancestor does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace WPFCommonControls.AttachedBehaviors
{
    public class WindowMaximizer : Behavior<Button>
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
            if (window == null) return;

            window.ToggleMaximized();
        }
    }
}
