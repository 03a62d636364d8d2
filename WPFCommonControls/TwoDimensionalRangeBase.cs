using System;
using System.Windows;
using System.Windows.Controls;

namespace WPFCommonControls
{
    /// <summary>
    /// Provides the base implementation of a two dimensional range control.
    /// </summary>
    /// <QualityBand>Experimental</QualityBand>
    public abstract class TwoDimensionalRangeBase : Control
    {
        /// <summary>
        /// Identifies the <see cref="P:XMaximum" /> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="P:XMaximum" /> dependency property.</returns>
        public static readonly DependencyProperty XMaximumProperty = DependencyProperty.Register("XMaximum", typeof(double), typeof(TwoDimensionalRangeBase), new PropertyMetadata(1.0, OnXMaximumChanged, CoerceXMaximum));
        /// <summary>
        /// Identifies the <see cref="P:XMinimum" /> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="P:XMinimum" /> dependency property.</returns>
        public static readonly DependencyProperty XMinimumProperty = DependencyProperty.Register("XMinimum", typeof(double), typeof(TwoDimensionalRangeBase), new PropertyMetadata(0.0, OnXMinimumChanged));
        /// <summary>
        /// Identifies the <see cref="P:XValue" /> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="P:XValue" /> dependency property.</returns>
        public static readonly DependencyProperty XValueProperty = DependencyProperty.Register("XValue", typeof(double), typeof(TwoDimensionalRangeBase), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, OnXValueChanged, ConstrainToXRange), IsValidDoubleValue);

        /// <summary>
        /// Identifies the <see cref="P:YMaximum" /> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="P:YMaximum" /> dependency property.</returns>
        public static readonly DependencyProperty YMaximumProperty = DependencyProperty.Register("YMaximum", typeof(double), typeof(TwoDimensionalRangeBase), new PropertyMetadata(1.0, OnYMaximumChanged, CoerceYMaximum));
        /// <summary>
        /// Identifies the <see cref="P:YMinimum" /> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="P:YMinimum" /> dependency property.</returns>
        public static readonly DependencyProperty YMinimumProperty = DependencyProperty.Register("YMinimum", typeof(double), typeof(TwoDimensionalRangeBase), new PropertyMetadata(0.0, OnYMinimumChanged));
        /// <summary>
        /// Identifies the <see cref="P:YValue" /> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="P:YValue" /> dependency property.</returns>
        public static readonly DependencyProperty YValueProperty = DependencyProperty.Register("YValue", typeof(double), typeof(TwoDimensionalRangeBase), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, OnYValueChanged, ConstrainToYRange), IsValidDoubleValue);

        /// <summary>
        /// Identifies the <see cref="E:XValueChanged" /> routed event.
        /// </summary>
        /// <returns>The identifier for the <see cref="E:XValueChanged" /> routed event.</returns>
        public static readonly RoutedEvent XValueChangedEvent = EventManager.RegisterRoutedEvent("XValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(TwoDimensionalRangeBase));
        /// <summary>
        /// Identifies the <see cref="E:YValueChanged" /> routed event.
        /// </summary>
        /// <returns>The identifier for the <see cref="E:YValueChanged" /> routed event.</returns>
        public static readonly RoutedEvent YValueChangedEvent = EventManager.RegisterRoutedEvent("YValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(TwoDimensionalRangeBase));

        /// <summary>
        /// Gets or sets the maximum allowable value along the x-axis.
        /// </summary>
        /// <returns>The maximum value along the x-axis. The default value is 1.</returns>
        public double XMaximum
        {
            get
            {
                return (double)GetValue(XMaximumProperty);
            }
            set
            {
                SetValue(XMaximumProperty, value);
            }
        }

        /// <summary>
        /// Keeps XValue inside the new range: a value coerced down earlier is re-evaluated against
        /// the base value, so raising XMaximum can restore it.
        /// </summary>
        private static void OnXMaximumChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TwoDimensionalRangeBase source = (TwoDimensionalRangeBase)sender;
            source.CoerceValue(XValueProperty);
            source.OnXMaximumChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnXMaximumChanged(double oldXMaximum, double newXMaximum)
        { }

        /// <summary>
        /// Keeps XMaximum at or above XMinimum; with XMinimum 5 a requested maximum of 3 becomes 5,
        /// while the requested 3 is still remembered as the base value.
        /// </summary>
        private static object CoerceXMaximum(DependencyObject sender, object value)
        {
            TwoDimensionalRangeBase source = (TwoDimensionalRangeBase)sender;
            double xMinimum = source.XMinimum;
            if ((double)value < xMinimum)
            {
                return xMinimum;
            }
            return value;
        }

        /// <summary>
        /// Gets or sets the minimum allowable value along the x-axis.
        /// </summary>
        /// <returns>The minimum value along the x-axis. The default value is 0.</returns>
        public double XMinimum
        {
            get
            {
                return (double)GetValue(XMinimumProperty);
            }
            set
            {
                SetValue (XMinimumProperty, value);
            }
        }

        /// <summary>
        /// Order matters: XMaximum is coerced first so that XValue is then clamped against a
        /// maximum that already respects the new minimum.
        /// </summary>
        private static void OnXMinimumChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TwoDimensionalRangeBase source = (TwoDimensionalRangeBase)sender;
            source.CoerceValue(XMaximumProperty);
            source.CoerceValue(XValueProperty);
            source.OnXMinimumChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnXMinimumChanged(double oldXMinimum, double newXMinimum)
        { }

        /// <summary>
        /// Gets or sets a value indicating the current x-value.
        /// </summary>
        /// <returns>The value at the current x-position of the <see cref="T:TwoDimensionalRangeBase" />. The default is 0.</returns>
        public double XValue
        {
            get
            {
                return (double)GetValue(XValueProperty);
            }
            set
            {
                SetValue(XValueProperty, value);
            }
        }

        /// <summary>
        /// Raises the bubbling XValueChanged event before the virtual hook, so element handlers see
        /// the change before subclass reactions run.
        /// </summary>
        private static void OnXValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TwoDimensionalRangeBase rangeBase = (TwoDimensionalRangeBase)sender;
            RoutedPropertyChangedEventArgs<double> changedArgs = new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue)
            {
                RoutedEvent = TwoDimensionalRangeBase.XValueChangedEvent
            };
            rangeBase.RaiseEvent(changedArgs);
            rangeBase.OnXValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnXValueChanged(double oldXValue, double newXValue)
        { }

        /// <summary>
        /// Clamps to [XMinimum, XMaximum]; with range 0 to 10 a request of 12 becomes 10 and -3
        /// becomes 0. Max is applied before Min, so if the bounds ever crossed, the maximum would
        /// win.
        /// </summary>
        private static object ConstrainToXRange(DependencyObject sender, object value)
        {
            TwoDimensionalRangeBase source = (TwoDimensionalRangeBase)sender;
            return Math.Min(source.XMaximum, Math.Max(source.XMinimum, (double)value));
        }



        /// <summary>
        /// Gets or sets the maximum allowable value along the y-axis.
        /// </summary>
        /// <returns>The maximum value along the y-axis. The default value is 1.</returns>
        public double YMaximum
        {
            get
            {
                return (double)GetValue(YMaximumProperty);
            }
            set
            {
                SetValue(YMaximumProperty, value);
            }
        }

        /// <summary>
        /// Re-coerces YValue against the new maximum, in the same way as the x-axis.
        /// </summary>
        private static void OnYMaximumChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TwoDimensionalRangeBase source = (TwoDimensionalRangeBase)sender;
            source.CoerceValue(YValueProperty);
            source.OnYMaximumChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnYMaximumChanged(double oldYMaximum, double newYMaximum)
        { }

        /// <summary>
        /// Keeps YMaximum at or above YMinimum; a smaller request is stored as YMinimum.
        /// </summary>
        private static object CoerceYMaximum(DependencyObject sender, object value)
        {
            TwoDimensionalRangeBase source = (TwoDimensionalRangeBase)sender;
            double yMinimum = source.YMinimum;
            if ((double)value < yMinimum)
            {
                return yMinimum;
            }
            return value;
        }

        /// <summary>
        /// Gets or sets the minimum allowable value along the y-axis.
        /// </summary>
        /// <returns>The minimum value along the y-axis. The default value is 0.</returns>
        public double YMinimum
        {
            get
            {
                return (double)GetValue(YMinimumProperty);
            }
            set
            {
                SetValue(YMinimumProperty, value);
            }
        }

        /// <summary>
        /// YMaximum is coerced before YValue so the value is clamped against a consistent range.
        /// </summary>
        private static void OnYMinimumChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TwoDimensionalRangeBase source = (TwoDimensionalRangeBase)sender;
            source.CoerceValue(YMaximumProperty);
            source.CoerceValue(YValueProperty);
            source.OnYMinimumChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnYMinimumChanged(double oldYMinimum, double newYMinimum)
        { }

        /// <summary>
        /// Gets or sets a value indicating the current y-value.
        /// </summary>
        /// <returns>The value at the current y-position of the <see cref="T:TwoDimensionalRangeBase" />. The default is 0.</returns>
        public double YValue
        {
            get
            {
                return (double)GetValue(YValueProperty);
            }
            set
            {
                SetValue(YValueProperty, value);
            }
        }

        /// <summary>
        /// Raises the routed YValueChanged event, then calls the virtual hook for subclasses.
        /// </summary>
        private static void OnYValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TwoDimensionalRangeBase rangeBase = (TwoDimensionalRangeBase)sender;
            RoutedPropertyChangedEventArgs<double> changedArgs = new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue)
            {
                RoutedEvent = TwoDimensionalRangeBase.YValueChangedEvent
            };
            rangeBase.RaiseEvent(changedArgs);
            rangeBase.OnYValueChanged((double)e.OldValue, (double)e.NewValue);
        }
        protected virtual void OnYValueChanged(double oldYValue, double newYValue)
        { }

        /// <summary>
        /// Clamps to [YMinimum, YMaximum], with the maximum taking precedence.
        /// </summary>
        private static object ConstrainToYRange(DependencyObject sender, object value)
        {
            TwoDimensionalRangeBase source = (TwoDimensionalRangeBase)sender;
            return Math.Min(source.YMaximum, Math.Max(source.YMinimum, (double)value));
        }

        /// <summary>
        /// Occurs when the <see cref="XValue" /> property changes.
        /// </summary>
        /// <returns>
        /// Occurs when the <see cref="XValue" /> property changes.
        /// </returns>
        public event RoutedEventHandler XValueChanged
        {
            add
            {
                AddHandler(XValueChangedEvent, value);
            }
            remove
            {
                RemoveHandler(XValueChangedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when the <see cref="YValue" /> property changes.
        /// </summary>
        /// <returns>
        /// Occurs when the <see cref="YValue" /> property changes.
        /// </returns>
        public event RoutedEventHandler YValueChanged
        {
            add
            {
                AddHandler(YValueChangedEvent, value);
            }
            remove
            {
                RemoveHandler(YValueChangedEvent, value);
            }
        }

        /// <summary>
        /// Specifies whether a given floating point property value is valid.
        /// </summary>
        /// <returns>true if the value is valid; otherwise, false.</returns>
        /// <param name="value">The property value to validate.</param>
        private static bool IsValidDoubleValue(object value)
        {
            // NaN and infinities are rejected before coercion; setting one throws an
            // ArgumentException instead of reaching the clamping callbacks.
            if (Double.IsNaN((double)value))
            {
                return false;
            }

            if (Double.IsInfinity((double)value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates and returns a <see cref="T:System.String"/> representation of this
        /// <see cref="T:TwoDimensionalRangeBase"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> representation of this <see cref="T:TwoDimensionalRangeBase"/>.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0}: XMinimum <{1}>, XMaximum <{2}>, XValue <{3}>, YMinimum <{4}>, YMaximum <{5}>, YValue <{6}>",
                this.GetType(), XMinimum, XMaximum, XValue, YMinimum, YMaximum, YValue);
        }
    }
}
