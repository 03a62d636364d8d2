/*
 * A templated control that shows up to nine toggle buttons laid out by direction, with at most one
 * checked at a time, kept in sync with the Direction and HasShadow dependency properties. Checking
 * a button clears the others and sets Direction and HasShadow, while unchecking the last one sets
 * HasShadow to false. Setting Direction from code checks the matching button through coercion, and
 * setting HasShadow to false unchecks them all. Each toggle change raises the bubbling
 * DirectionButtonToggled event.
 */
using System;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WPFCommonControls
{
    /// <summary>
    /// Any part the template does not provide is left out of the lookup and takes no part in
    /// selection.
    /// </summary>
    [TemplatePart(Name = "PART_TopToggleButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_BottomToggleButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_BottomRightToggleButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_TopLeftToggleButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_TopRightToggleButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_LeftToggleButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_CenterToggleButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_RightToggleButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_BottomLeftToggleButton", Type = typeof(ToggleButton))]

    public class ShadowPicker : Control
    {
        public ShadowPicker()
        {

        }

        static ShadowPicker()
        {
            // Makes the control look up its default style keyed by its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShadowPicker), new FrameworkPropertyMetadata(typeof(ShadowPicker)));
        }

        /// <summary>
        /// Maps each direction to its template button. It is null until OnApplyTemplate runs, and
        /// it holds only the parts the template supplies.
        /// </summary>
        private System.Collections.Generic.Dictionary<Direction, ToggleButton> _toggleButtonDictionary;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _toggleButtonDictionary = new System.Collections.Generic.Dictionary<Direction, ToggleButton>()
            {
                { Direction.TopLeft,      GetTemplateChild("PART_TopLeftToggleButton") as ToggleButton },
                { Direction.Top,          GetTemplateChild("PART_TopToggleButton") as ToggleButton },
                { Direction.TopRight,     GetTemplateChild("PART_TopRightToggleButton") as ToggleButton },

                { Direction.Left,         GetTemplateChild("PART_LeftToggleButton") as ToggleButton },
                { Direction.Center,       GetTemplateChild("PART_CenterToggleButton") as ToggleButton },
                { Direction.Right,        GetTemplateChild("PART_RightToggleButton") as ToggleButton },

                { Direction.BottomLeft,   GetTemplateChild("PART_BottomLeftToggleButton") as ToggleButton },
                { Direction.Bottom,       GetTemplateChild("PART_BottomToggleButton") as ToggleButton },
                { Direction.BottomRight,  GetTemplateChild("PART_BottomRightToggleButton") as ToggleButton }
            };

            // Drops directions whose part is missing, so later code can use every value without
            // null checks.
            _toggleButtonDictionary = _toggleButtonDictionary.Where(pair => pair.Value != null).ToDictionary(pair => pair.Key, pair => pair.Value);

            _toggleButtonDictionary.Values.ToList().ForEach(x =>
            {
                x.Checked += DirectionToggleButton_Checked;
                x.Unchecked += DirectionToggleButton_Unchecked;
            });

            // Reflects the current Direction on the new buttons, since Direction may have been set
            // before the template existed.
            CheckToggleInDirection(Direction);
        }

        private void DirectionToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            var checkedToggle = (ToggleButton)sender;
            // Unchecking the others fires their Unchecked handlers first, so one click can raise
            // DirectionButtonToggled more than once.
            ClearAllTogglesBut(checkedToggle);
            // The sender is one of the dictionary's buttons, so its key is found. Setting
            // Direction runs coercion, which sets this already-checked button to checked again
            // without firing Checked a second time.
            Direction = _toggleButtonDictionary.FirstOrDefault(pair => Equals(pair.Value, checkedToggle)).Key;
            HasShadow = AnyTogglesChecked();

            RaiseEvent(new RoutedEventArgs(DirectionButtonToggledEvent));
        }

        private void DirectionToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // When the user unchecks the only checked button, HasShadow turns false, and
            // OnHasShadowChanged then unchecks all buttons, which are already clear.
            HasShadow = AnyTogglesChecked();

            RaiseEvent(new RoutedEventArgs(DirectionButtonToggledEvent));
        }

        private void ClearAllTogglesBut(ToggleButton toggle)
        {
            _toggleButtonDictionary.Values.Where(x => !Equals(x, toggle)).ToList().ForEach(c => c.IsChecked = false);
        }

        private bool AnyTogglesChecked()
        {
            return _toggleButtonDictionary.Values.Any(x => x.IsChecked == true);
        }

        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register(
            "Direction", typeof(Direction), typeof(ShadowPicker), new PropertyMetadata(Direction.Top, OnDirectionChanged, CoerceDirectionChanged));
        public Direction Direction
        {
            get { return (Direction)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        private static void OnDirectionChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Coercion is used only for its side effect of checking the matching button; the value
        /// itself passes through unchanged.
        /// </summary>
        private static object CoerceDirectionChanged(DependencyObject d, object value)
        {

            ((ShadowPicker)d).CheckToggleInDirection((Direction)value);

            return value;
        }

        private void CheckToggleInDirection(Direction direction)
        {
            // While HasShadow is false, no button is checked, so Direction changes quietly and
            // shows once HasShadow becomes true again.
            if (_toggleButtonDictionary == null || !HasShadow)
                return;

            ToggleButton toggleButton;
            _toggleButtonDictionary.TryGetValue(direction, out toggleButton);

            if (toggleButton == null)
                return;

            // Checking fires DirectionToggleButton_Checked, which unchecks the previously selected
            // button.
            toggleButton.IsChecked = true;
        }

        /// <summary>
        /// Defaults to true, so the default Direction of Top shows as checked once the template
        /// applies, if that part exists.
        /// </summary>
        public static readonly DependencyProperty HasShadowProperty = DependencyProperty.Register(
            "HasShadow", typeof(bool), typeof(ShadowPicker), new PropertyMetadata(true, OnHasShadowChanged));
        public bool HasShadow
        {
            get { return (bool)GetValue(HasShadowProperty); }
            set { SetValue(HasShadowProperty, value); }
        }

        private static void OnHasShadowChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var shadowPicker = (ShadowPicker)sender;

            if (shadowPicker.HasShadow)
                shadowPicker.CheckToggleInDirection(shadowPicker.Direction);
            else
            {
                // Each uncheck fires DirectionToggleButton_Unchecked, which sets HasShadow to
                // false again (no change) and raises DirectionButtonToggled.
                if (shadowPicker._toggleButtonDictionary != null)
                    shadowPicker._toggleButtonDictionary.Values.ToList().ForEach((ToggleButton button) => { button.IsChecked = false; });
            }
        }

        /// <summary>
        /// The event bubbles and carries no data, so handlers read Direction and HasShadow from the
        /// control.
        /// </summary>
        public static readonly RoutedEvent DirectionButtonToggledEvent = EventManager.RegisterRoutedEvent(
            "DirectionButtonToggled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShadowPicker));

        public event RoutedEventHandler DirectionButtonToggled
        {
            add { AddHandler(DirectionButtonToggledEvent, value); }
            remove { RemoveHandler(DirectionButtonToggledEvent, value); }
        }
    }
}
