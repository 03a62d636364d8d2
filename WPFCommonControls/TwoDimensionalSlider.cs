/*
 * Turns mouse input into an X/Y value pair and places a pointer element to match. A left press
 * anywhere on the control, or a drag of the PART_Thumb part, reads the mouse position and converts
 * pixels to values using the mapping at the end of the class. It then assigns XValue and YValue,
 * which the base class coerces into range, and the value-changed overrides move PART_Pointer
 * through its Canvas offsets. IsAdjustingXAndY is true only between the thumb's DragStarted and
 * DragCompleted, which lets derived classes tell drag updates apart from other changes. The
 * offsets depend on ActualWidth and ActualHeight, so they are only meaningful after layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WPFCommonControls
{
    /// <summary>
    /// Represents a control that allows the user to select values from an X and Y range
    /// by moving a slider control along both axes.
    /// </summary>
    /// <QualityBand>Experimental</QualityBand>
    [TemplatePart(Name = "PART_Thumb", Type = typeof(Thumb))]    
    [TemplatePart(Name = "PART_Pointer", Type = typeof(Control))]
    public class TwoDimensionalSlider : TwoDimensionalRangeBase
    {
        /// <summary>
        /// Set to true when a thumb drag starts and to false when it completes; a plain click does
        /// not change it.
        /// </summary>
        public static readonly DependencyProperty IsAdjustingXAndYProperty;

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Both template parts are optional. A template without a Thumb gets no drag handling,
            // and one without a pointer gets no positioning.
            TwoDimensionalSliderThumb = this.GetTemplateChild("PART_Thumb") as Thumb;
            if (TwoDimensionalSliderThumb != null)
            {
                TwoDimensionalSliderThumb.DragStarted += OnThumbDragStarted;
                TwoDimensionalSliderThumb.DragDelta += OnThumbDragDelta;
                TwoDimensionalSliderThumb.DragCompleted += OnThumbDragCompleted;
            }
            TwoDimensionalSliderPointer = this.GetTemplateChild("PART_Pointer") as FrameworkElement;
            if (TwoDimensionalSliderPointer != null)
            {
                // Turning off hit testing on the pointer sends presses over it to the elements
                // below it instead.
                TwoDimensionalSliderPointer.IsHitTestVisible = false;
            }
        }

        protected FrameworkElement TwoDimensionalSliderPointer { get; set; }

        protected Thumb TwoDimensionalSliderThumb { get; set; }

        public bool InvertX { get; set; }

        public bool InvertY { get; set; }

        protected virtual void OnThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            IsAdjustingXAndY = true;
        }

        protected virtual void OnThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            UpdateXAndY();
        }

        protected void UpdateXAndY()
        {
            // The position is relative to the thumb, but the conversions scale it by this
            // control's ActualWidth and ActualHeight.
            Point mousePosition = NativeMethods.GetMousePosition(TwoDimensionalSliderThumb);
            XValue = XValueFromXOffset(mousePosition.X);
            YValue = YValueFromYOffset(mousePosition.Y);
            // Called explicitly because assigning an unchanged value raises no change callback,
            // yet the pointer may still need placing.
            UpdateTwoDimensionalSliderPointerPosition();
        }

        protected virtual void UpdateTwoDimensionalSliderPointerPosition()
        {
            if (TwoDimensionalSliderPointer == null)
                return;

            // An inverted axis measures from the right or bottom edge. With YMinimum 0, YMaximum
            // 255, height 100 and YValue 200, the pointer's bottom sits about 78.4 pixels up. Only
            // Canvas offsets are set, so they place the pointer only when it sits inside a Canvas.
            if (InvertX)
                Canvas.SetRight(TwoDimensionalSliderPointer, XOffsetFromXValue(this.XValue));
            else
                Canvas.SetLeft(TwoDimensionalSliderPointer, XOffsetFromXValue(this.XValue));

            if (InvertY)
                Canvas.SetBottom(TwoDimensionalSliderPointer, YOffsetFromYValue(this.YValue));
            else
                Canvas.SetTop(TwoDimensionalSliderPointer, YOffsetFromYValue(this.YValue));
        }

        static TwoDimensionalSlider()
        {
            IsAdjustingXAndYProperty = DependencyProperty.Register("IsAdjustingXAndY", typeof(bool), typeof(TwoDimensionalSlider), new PropertyMetadata(false));
            // Replaces the defaults (a maximum of 10 instead of 1) and marks the values as
            // affecting measure. The base change and coerce callbacks still run, because the new
            // metadata supplies none.
            XMinimumProperty.OverrideMetadata(typeof(TwoDimensionalSlider), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
            XMaximumProperty.OverrideMetadata(typeof(TwoDimensionalSlider), new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
            XValueProperty.OverrideMetadata(typeof(TwoDimensionalSlider), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
            YMinimumProperty.OverrideMetadata(typeof(TwoDimensionalSlider), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
            YMaximumProperty.OverrideMetadata(typeof(TwoDimensionalSlider), new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
            YValueProperty.OverrideMetadata(typeof(TwoDimensionalSlider), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
            // handledEventsToo is true, so the press is still seen after a child such as the thumb
            // has marked it handled.
            EventManager.RegisterClassHandler(typeof(TwoDimensionalSlider), Mouse.MouseDownEvent, new MouseButtonEventHandler(OnMouseLeftButtonDown), true);
        }

        protected virtual void OnThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsAdjustingXAndY = false;
        }

        protected override void OnXValueChanged(double oldXValue, double newXValue)
        {
            base.OnXValueChanged(oldXValue, newXValue);
            this.UpdateTwoDimensionalSliderPointerPosition();                       
        }

        protected override void OnYValueChanged(double oldYValue, double newYValue)
        {
            base.OnYValueChanged(oldYValue, newYValue);
            this.UpdateTwoDimensionalSliderPointerPosition();            
        }

        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            TwoDimensionalSlider slider = (TwoDimensionalSlider)sender;
            // Takes focus on the first press. e.Handled stays true if it already was, and becomes
            // true when focusing succeeds.
            if (!slider.IsKeyboardFocusWithin)
            {
                e.Handled = slider.Focus() || e.Handled;
            }
            // Jumps the values to the clicked point without setting IsAdjustingXAndY.
            slider.UpdateXAndY();
        }

        public bool IsAdjustingXAndY
        {
            get
            {
                return (bool)GetValue(IsAdjustingXAndYProperty);
            }
            set
            {
                SetValue(IsAdjustingXAndYProperty, value);
            }
        }

        protected double XDifference
        {
            get
            {
                // Never negative once coercion has run, since XMaximum is coerced to at least
                // XMinimum; it is zero when the two are equal.
                return XMaximum - XMinimum;
            }
        }

        protected double YDifference
        {
            get
            {
                return YMaximum - YMinimum;
            }
        }                

        /// <summary>
        /// Maps a pixel offset to a value: with XMaximum 255, XMinimum 0, width 200 and offset 50,
        /// the value is 63.75; inverted, it is 191.25. XMinimum is added, and coercion later clamps
        /// offsets outside the control.
        /// </summary>
        protected double XValueFromXOffset(double horizontalOffset)
        {
            if (InvertX)
                return XMinimum + (XDifference) * ((this.ActualWidth - horizontalOffset) / this.ActualWidth);
            else
                return XMinimum + (XDifference) * (horizontalOffset / this.ActualWidth);
        }

        /// <summary>
        /// Same mapping as the x-axis. With inversion, height 100, YMaximum 255 and an offset 25
        /// pixels from the top, the value is 255 × 75/100 = 191.25, so the top edge is the maximum.
        /// </summary>
        protected double YValueFromYOffset(double verticalOffset)
        {
            if (InvertY)
                return YMinimum + (YDifference) * ((this.ActualHeight - verticalOffset) / this.ActualHeight);
            else
                return YMinimum + (YDifference) * (verticalOffset / this.ActualHeight);
        }

        protected double XOffsetFromXValue(double xValue)
        {
            // Inverse of the uninverted mapping: XValue 127.5, with a range of 0 to 255 and a
            // width of 200, gives 100 pixels. The inverted case reuses this by measuring from the
            // opposite edge.
            return (this.ActualWidth * ((xValue - XMinimum) / (XDifference)));
        }

        protected double YOffsetFromYValue(double yValue)
        {
            return (this.ActualHeight * ((yValue - YMinimum) / (YDifference)));
        }
    }
}
