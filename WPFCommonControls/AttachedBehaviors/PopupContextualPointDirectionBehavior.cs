using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using WPFCommonControls.CustomShapes;

namespace WPFCommonControls.AttachedBehaviors
{
    /// <summary>
    /// Points a PointingSquaredRectangle toward the placement target each time the popup opens,
    /// since placement can differ between openings.
    /// </summary>
    public class PopupContextualPointDirectionBehavior : Behavior<Popup>
    {
        public PointingSquaredRectangle PointingRectangle
        {
            get { return (PointingSquaredRectangle)GetValue(PointingRectangleProperty); }
            set { SetValue(PointingRectangleProperty, value); }
        }

        public static readonly DependencyProperty PointingRectangleProperty =
            DependencyProperty.Register("PointingRectangle", 
                                        typeof(PointingSquaredRectangle),
                                        typeof(PopupContextualPointDirectionBehavior),
                                        new PropertyMetadata(null));

        private Popup _attachedPopup;

        /// <summary>
        /// Called once immediately after the behavior is attached.
        ///
        /// See the Loaded Life-cycle event.
        /// </summary>
        protected override void OnAttached()
        {
            _attachedPopup = AssociatedObject;

            _attachedPopup.Opened += OnParentPopupOpened;
                       
            base.OnAttached();
        }

        /// <summary>
        /// Called once just before the behavior detaches from an element, 
        /// but the element will be accessible just like in OnAttached()
        /// and all the behavior’s attachments to it are still attached.
        ///
        /// See the Unloaded Life-cycle event.
        /// </summary>
        protected override void OnDetaching()
        {
            _attachedPopup.Opened -= OnParentPopupOpened;
            
            base.OnDetaching();
        }

        private void OnParentPopupOpened ( object sender, EventArgs e )
        {
            if( PointingRectangle == null )
                return;

            // A popup above its target points down. Any other placement, including beside the
            // target, points up.
            PointingRectangle.PointPosition = PopupIsAboveTarget() ? Position.Bottom : Position.Top;
        }
        
        private bool PopupIsAboveTarget()
        {
            // The child's top-left corner in the target's coordinates. A negative Y means the
            // popup starts above the target's top edge. This relies on Child and PlacementTarget
            // being set when the popup opens.
            var topPoint = _attachedPopup.Child.TranslatePoint(new Point(0,0), _attachedPopup.PlacementTarget);
            return topPoint.Y < 0;
        }
    }
}
