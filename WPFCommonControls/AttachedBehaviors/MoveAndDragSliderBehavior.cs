/*
 * Lets one press on a slider's track both jump the thumb to that point and carry on as a drag.
 * Attaching turns on IsMoveToPointEnabled. On Loaded the behavior finds the Thumb in the visual
 * tree and listens for it to pass under the mouse. When the thumb arrives under a held left button
 * while nothing holds mouse capture, the behavior raises a synthetic MouseLeftButtonDown on the
 * thumb so it starts dragging.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace WPFCommonControls.AttachedBehaviors
{
    public class MoveAndDragSliderBehavior : Behavior<Slider>
    {
        private Slider _attachedElement;
        private Thumb _attachedElementThumb;

        protected override void OnAttached()
        {
            _attachedElement = AssociatedObject;
            _attachedElement.IsMoveToPointEnabled = true;
            _attachedElement.Loaded += _attachedElement_Loaded;
        }


        protected override void OnDetaching()
        {
            _attachedElement.Loaded -= _attachedElement_Loaded;
            if (_attachedElementThumb != null)
            {
                _attachedElementThumb.MouseEnter -= _attachedElementThumb_MouseEnter;
            }
        }

        private void _attachedElement_Loaded(object sender, RoutedEventArgs e)
        {
            // If no Thumb is found, no handler is attached and only move-to-point remains.
            _attachedElementThumb = _attachedElement.FindChildInVisualTree<Thumb>();

            if (_attachedElementThumb != null)
            {
                _attachedElementThumb.MouseEnter += _attachedElementThumb_MouseEnter;
            }
        }

        private static void _attachedElementThumb_MouseEnter(object sender, MouseEventArgs e)
        {
            // Seems like left button down don't occur, maybe due to thumb preoccupation

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            // Forward only while no element holds mouse capture: the slider handled the press that
            // moved the thumb, so nothing captured it.
            if (e.MouseDevice.Captured != null)
            {
                return;
            }

            // Forward left button down to thumb

            var newEvent = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
                {
                    RoutedEvent = UIElement.MouseLeftButtonDownEvent,
                };

            // The event goes to the thumb that raised MouseEnter; any other sender type is
            // ignored.
            var thumb = sender as Thumb;

            if (thumb != null)
            {
                thumb.RaiseEvent(newEvent);
            }
        }
    }
}
