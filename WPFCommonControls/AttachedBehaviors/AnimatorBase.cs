/*
 * Slides elements from where they were laid out last time to where layout now puts them. Derived
 * behaviors override the LayoutUpdated handler to call AnimateVisual for the elements they animate
 * before the base handler runs. AnimateVisual measures an element's top-left in the attached
 * element's coordinates and compares it with the point saved on that element in the previous pass.
 * When the two differ, it animates a TranslateTransform from the difference back to zero.
 * SizeChanged sets PanelResizing and the base LayoutUpdated handler clears it, so passes that
 * follow a resize can be skipped unless ShouldAnimateOnPanelResize is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WPFCommonControls.AttachedBehaviors
{
    using System.Windows.Interactivity;
    
    public abstract class AnimatorBase<T> : Behavior<T> where T : FrameworkElement
    {
        /// <summary>
        /// Same object as AssociatedObject. It raises the layout and size events, and all positions
        /// are measured in its coordinates.
        /// </summary>
        protected T AttachedElement;
        /// <summary>
        /// Set on every SizeChanged and cleared by the base LayoutUpdated handler. It stays true
        /// for AnimateVisual calls a derived handler makes before calling the base handler.
        /// </summary>
        protected bool PanelResizing;

        protected override void OnAttached()
        {
            AttachedElement = AssociatedObject;
            AttachedElement.LayoutUpdated += AttachedElementLayoutUpdated;
            AttachedElement.SizeChanged += AttachedElementSizeChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AttachedElement.LayoutUpdated -= AttachedElementLayoutUpdated;
            AttachedElement.SizeChanged -= AttachedElementSizeChanged;
        }
        
        private void AttachedElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            PanelResizing = true;
        }

        protected virtual void AttachedElementLayoutUpdated(object sender, EventArgs e)
        {
            PanelResizing = false;
        }

        protected void AnimateVisual(UIElement element)
        {
            Point newRelativeLocation;

            // TransformToAncestor includes the element's current RenderTransform, so during an
            // animation this is the drawn position, and the inverse step below removes it. For
            // example, layout slot x=100 drawn with translate X=-40 gives 60, and the inverse
            // restores 100. If the point cannot be transformed, the method returns without saving
            // anything.
            if (!element.TransformToAncestor(AttachedElement).TryTransform(new Point(0, 0), out newRelativeLocation))
                return;

            var panelResizingAndShouldntAnimate = PanelResizing && !ShouldAnimateOnPanelResize;

            // When this block is skipped, the new location is still saved below, so a later pass
            // animates from the current spot.
            if (ShouldAnimate && !panelResizingAndShouldntAnimate)
            {
                // get the new position.
                if (element.RenderTransform != null && element.RenderTransform.Inverse != null)
                {
                    // Undo the current visual transform on the new layout.
                    if (!element.RenderTransform.Inverse.TryTransform(newRelativeLocation, out newRelativeLocation))
                        return;
                }

                // get the old position.
                var oldRelativeLocation = (Point)element.GetValue(SavedLocationProperty);

                // Animation is dropped when no location was stored yet, since that read would give
                // the default (0,0). It is also dropped when the element has opted out.
                var shouldAnimate = true;

 
                if (element.ReadLocalValue(SavedLocationProperty) == DependencyProperty.UnsetValue)
                {
                    // we don't know where it was before
                    shouldAnimate = false;
                }

                // ReadLocalValue sees only a locally set value, so a false
                // ShouldAnimateObjectLocation coming from a style or trigger does not disable
                // animation.
                if(element.ReadLocalValue(ShouldAnimateObjectLocationProperty) != DependencyProperty.UnsetValue)
                {
                    if ((bool) element.ReadLocalValue(ShouldAnimateObjectLocationProperty) == false)
                    {
                        // Animation has been disabled for this element
                        shouldAnimate = false;
                    }
                }
            
                if (shouldAnimate)
                {
                    // get the old position of the thing taking into account its transform.

                    if (element.RenderTransform != null)
                    {
                        // The old slot passed through the current transform is where the element
                        // is drawn right now, so an interrupted slide restarts from the visible
                        // position instead of jumping.
                        if (!element.RenderTransform.TryTransform(oldRelativeLocation, out oldRelativeLocation))
                            return;
                    }

                    if (!AreReallyClose(oldRelativeLocation, newRelativeLocation))
                    {
                        // animate any difference.
                        element.RenderTransform = new TranslateTransform();

                        // The offset is old minus new. A move from x=0 to x=100 animates X from
                        // -100 to 0, so the element starts at its old spot and slides in. The
                        // fresh transform replaces any RenderTransform the element had, and a
                        // disabled axis stays at 0 and jumps.
                        if (ShouldAnimateX)
                            element.RenderTransform.BeginAnimation(TranslateTransform.XProperty, MakeAnimation(oldRelativeLocation.X - newRelativeLocation.X));
                        if (ShouldAnimateY)
                            element.RenderTransform.BeginAnimation(TranslateTransform.YProperty, MakeAnimation(oldRelativeLocation.Y - newRelativeLocation.Y));
                        
                        if(ShouldAnimateX || ShouldAnimateY)
                        {
                            // Hit testing goes off at time zero and back on at _duration, the same
                            // length as the slide.
                            if (!IsHitTestVisibleDuringAnimation)
                            {
                                // Turn off IsHitTestVisible during the animation to prevent weird 'jumping' when clicking
                                var anim = new BooleanAnimationUsingKeyFrames();
                                anim.KeyFrames.Add(new DiscreteBooleanKeyFrame(false, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))));
                                anim.KeyFrames.Add(new DiscreteBooleanKeyFrame(true, KeyTime.FromTimeSpan(_duration.TimeSpan)));
                                element.BeginAnimation(UIElement.IsHitTestVisibleProperty, anim);
                            }
                        }

                    }
                }
            }

            // remember the top/left location for next time.
            element.SetValue(SavedLocationProperty, newRelativeLocation);
        }

        /// <summary>
        /// Points count as equal when both axes differ by less than 0.001, e.g. (10, 5) and
        /// (10.0004, 5).
        /// </summary>
        protected static bool AreReallyClose( Point p1, Point p2)
        {
            // seems if we animate between extremely close but not quite equal values, the animation is quite jittery.
            return Math.Abs(p1.X - p2.X) < 0.001 && Math.Abs(p1.Y - p2.Y) < 0.001;
        }
        
        protected DoubleAnimation MakeAnimation( double start)
        {
            return new DoubleAnimation(start, 0, _duration ) { EasingFunction = _easingFunction };
        }

        public bool ShouldAnimateX
        {
            get { return (bool)GetValue(ShouldAnimateXProperty); }
            set { SetValue(ShouldAnimateXProperty, value); }
        }

        public bool ShouldAnimateY
        {
            get { return (bool)GetValue(ShouldAnimateYProperty); }
            set { SetValue(ShouldAnimateYProperty, value); }
        }

        public bool ShouldAnimateOnPanelResize
        {
            get { return (bool)GetValue(ShouldAnimateOnPanelResizeProperty); }
            set { SetValue(ShouldAnimateOnPanelResizeProperty, value); }
        }

        public bool ShouldAnimate
        {
            get { return (bool)GetValue(ShouldAnimateProperty); }
            set { SetValue(ShouldAnimateProperty, value); }
        }

        public bool IsHitTestVisibleDuringAnimation
        {
            get { return (bool)GetValue(IsHitTestVisibleDuringAnimationProperty); }
            set { SetValue(IsHitTestVisibleDuringAnimationProperty, value); }
        }

        public static bool GetShouldAnimateObjectLocation(DependencyObject d)
        {
            return (bool)(d.GetValue(ShouldAnimateObjectLocationProperty));
        }

        public static void SetShouldAnimateObjectLocation(DependencyObject d, bool value)
        {
            d.SetValue(ShouldAnimateObjectLocationProperty, value);
        }

        #region Statics

        /// <summary>
        /// X, Y, ShouldAnimate and IsHitTestVisibleDuringAnimation default to true.
        /// ShouldAnimateOnPanelResize defaults to false.
        /// </summary>
        public static readonly DependencyProperty ShouldAnimateXProperty =
            DependencyProperty.Register("ShouldAnimateX", typeof(bool), typeof(AnimatorBase<T>), new PropertyMetadata(true));

        public static readonly DependencyProperty ShouldAnimateYProperty =
            DependencyProperty.Register("ShouldAnimateY", typeof(bool), typeof(AnimatorBase<T>), new PropertyMetadata(true));

        public static readonly DependencyProperty ShouldAnimateOnPanelResizeProperty =
            DependencyProperty.Register("ShouldAnimateOnPanelResize", typeof(bool), typeof(AnimatorBase<T>), new PropertyMetadata(false));

        public static readonly DependencyProperty ShouldAnimateProperty =
            DependencyProperty.Register("ShouldAnimate", typeof(bool), typeof(AnimatorBase<T>), new PropertyMetadata(true));

        public static readonly DependencyProperty IsHitTestVisibleDuringAnimationProperty =
            DependencyProperty.Register("IsHitTestVisibleDuringAnimation", typeof(bool), typeof(AnimatorBase<T>), new PropertyMetadata(true));

        /// <summary>
        /// Stored on each animated element, not on the behavior. With no metadata, an unset read
        /// returns (0,0), which is why AnimateVisual checks ReadLocalValue first.
        /// </summary>
        protected static readonly DependencyProperty SavedLocationProperty =
            DependencyProperty.RegisterAttached("SavedLocation", typeof(Point), typeof(AnimatorBase<T>));

        // Can be disabled on a per element basis to avoid animation the element's location.
        public static readonly DependencyProperty ShouldAnimateObjectLocationProperty =
            DependencyProperty.RegisterAttached("ShouldAnimateObjectLocation", typeof(bool), typeof(AnimatorBase<T>), new FrameworkPropertyMetadata(true));

        #endregion

        /// <summary>
        /// 0.3 s unless replaced through the write-only Duration property (in seconds). It times
        /// both the slide and the hit-test keyframes.
        /// </summary>
        protected Duration _duration = new Duration( TimeSpan.FromSeconds(0.3));

        public double Duration
        {
            set { _duration = TimeSpan.FromSeconds(value);}
        }

        /// <summary>
        /// An ease-out with exponent 4 moves fast first and settles slowly. EasingFunction replaces
        /// it only for animations created afterwards.
        /// </summary>
        private IEasingFunction _easingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut, Exponent = 4 };

        public IEasingFunction EasingFunction
        {
            set { _easingFunction = value; }
        }
    }
}
