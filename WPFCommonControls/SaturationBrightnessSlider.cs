/*
 * Turns this two-dimensional slider into a saturation/brightness picker: the x-axis carries
 * Saturation and the y-axis carries Brightness, both from 0 to 255, while Hue only recolors the
 * saturation gradient. Clicks and drags change XValue and YValue, and the overrides round those
 * into Saturation and Brightness. Setting Saturation or Brightness from outside writes them back
 * into XValue and YValue, except during a thumb drag. The base class flag IsAdjustingXAndY is the
 * shared state that breaks this loop while dragging.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace WPFCommonControls
{
    /// <summary>
    /// A slider that allows the user to select a hue value
    /// from a range of degrees that must fall from 0 to 359,
    /// and a saturation and brightness value, each from a
    /// range from 0 to 255.
    /// </summary>
    public class SaturationBrightnessSlider : TwoDimensionalSlider
    {
        public static readonly DependencyProperty HueProperty;

        public static readonly DependencyProperty SaturationProperty;

        public static readonly DependencyProperty BrightnessProperty;

        /// <summary>
        /// Horizontal brush from white to the hue color. The default runs white to red, which
        /// matches Hue 0, because the change callback does not run for a default value.
        /// </summary>
        public static readonly DependencyProperty SaturationGradientProperty;

        /// <summary>
        /// Vertical brush (angle 90) running from transparent at the top to black at the bottom.
        /// </summary>
        public static readonly DependencyProperty BrightnessGradientProperty;

        static SaturationBrightnessSlider()
        {
            // Hue is coerced before it is stored, so 400 becomes 359 and -5 becomes 0;
            // OnHueChanged only ever sees the clamped value.
            HueProperty = DependencyProperty.Register(
                "Hue",
                typeof(int),
                typeof(SaturationBrightnessSlider),
                new PropertyMetadata(0, OnHueChanged, ConstrainToHueRange));

            SaturationProperty = DependencyProperty.Register(
                "Saturation",
                typeof(int),
                typeof(SaturationBrightnessSlider),
                new PropertyMetadata(0, OnSaturationBrightnessChanged));

            BrightnessProperty = DependencyProperty.Register(
                "Brightness",
                typeof(int),
                typeof(SaturationBrightnessSlider),
                new PropertyMetadata(255, OnSaturationBrightnessChanged));

            SaturationGradientProperty = DependencyProperty.Register(
                "SaturationGradient",
                typeof(LinearGradientBrush),
                typeof(SaturationBrightnessSlider),
                new PropertyMetadata(new LinearGradientBrush(Colors.White, Colors.Red, 0)));

            BrightnessGradientProperty = DependencyProperty.Register(
                "BrightnessGradient",
                typeof(LinearGradientBrush),
                typeof(SaturationBrightnessSlider),
                new PropertyMetadata(new LinearGradientBrush(Colors.Transparent, Colors.Black, 90)));

            // Makes WPF look up the theme style keyed by this type instead of the one keyed by the
            // base slider.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SaturationBrightnessSlider), new FrameworkPropertyMetadata(typeof(SaturationBrightnessSlider)));
        }

        public SaturationBrightnessSlider()
        {
            XMinimum = YMinimum = 0;
            XMaximum = YMaximum = 255;            
            // With InvertY set, YValue 255 maps to the top edge, so full brightness sits at the
            // top and the pointer is placed with Canvas.SetBottom.
            this.InvertY = true;
            this.Loaded += SaturationBrightnessSlider_Loaded;
        }

        void SaturationBrightnessSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualWidth and ActualHeight are zero before layout, so the pointer is placed again
            // once the control is loaded and sized.
            this.UpdateTwoDimensionalSliderPointerPosition();
        }
               
        public int Hue
        {
            get
            {
                return (int)GetValue(HueProperty);
            }
            set
            {
                SetValue(HueProperty, value);
            }
        }

        private static void OnHueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SaturationBrightnessSlider slider = (SaturationBrightnessSlider)sender;
            slider.OnHueChanged();
        }

        private void OnHueChanged()
        {
            // Builds the full-saturation, full-brightness color for the current hue and makes it
            // the right-hand end of a new gradient from white. The brush is replaced rather than
            // edited.
            var nativeColor = new HSBColor(Hue, 255, 255).Color;
            var newSaturationGradientTopColor = Color.FromArgb(nativeColor.A, nativeColor.R, nativeColor.G, nativeColor.B);
            this.SaturationGradient = new LinearGradientBrush(Colors.White, newSaturationGradientTopColor, 0);
        }

        private static object ConstrainToHueRange(DependencyObject sender, object value)
        {
            return Math.Min(359, Math.Max(0, (int)value));
        }

        public int Saturation
        {
            get
            {
                return (int)GetValue(SaturationProperty);
            }
            set
            {
                SetValue(SaturationProperty, value);
            }
        }

        public int Brightness
        {
            get
            {
                return (int)GetValue(BrightnessProperty);
            }
            set
            {
                SetValue(BrightnessProperty, value);
            }
        }

        private static void OnSaturationBrightnessChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SaturationBrightnessSlider slider = (SaturationBrightnessSlider)sender;
            slider.OnSaturationBrightnessChanged();
        }

        private void OnSaturationBrightnessChanged()
        {
            // During a thumb drag, XValue and YValue are the source of truth. Writing the rounded
            // integers back here would snap the pointer to whole steps while the mouse moves.
            if(this.IsAdjustingXAndY)
            {
                return;
            }
            XValue = Saturation;
            YValue = Brightness;            
        }

        public LinearGradientBrush SaturationGradient
        {
            get
            {
                return (LinearGradientBrush)GetValue(SaturationGradientProperty);
            }
            set
            {
                SetValue(SaturationGradientProperty, value);
            }
        }

        public LinearGradientBrush BrightnessGradient
        {
            get
            {
                return (LinearGradientBrush)GetValue(BrightnessGradientProperty);
            }
            set
            {
                SetValue(BrightnessGradientProperty, value);
            }
        }

        protected override void OnXValueChanged(double oldXValue, double newXValue)
        {            
            base.OnXValueChanged(oldXValue, newXValue);
            // Convert.ToInt16 rounds to the nearest integer, and halves go to the even neighbour:
            // XValue 63.75 gives 64, and 64.5 also gives 64. Both properties are refreshed here
            // because either axis can change in the same mouse update.
            this.Saturation = Convert.ToInt16(XValue);
            this.Brightness = Convert.ToInt16(YValue);
        }

        protected override void OnYValueChanged(double oldYValue, double newYValue)
        {
            base.OnYValueChanged(oldYValue, newYValue);
            // Mirrors OnXValueChanged, so a change on either axis updates both integer properties.
            this.Saturation = Convert.ToInt16(XValue);
            this.Brightness = Convert.ToInt16(YValue);
        }
    }
}
