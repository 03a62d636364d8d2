/*
 * Switches the attached element between two named visual states according to TrueCondition. The
 * switch runs from the property's coerce callback when a value is set, and again on Loaded, so the
 * current state is applied once the element is ready. Before attachment the element field is null,
 * so updates are skipped until Loaded applies them. ControlTemplateElement chooses which
 * VisualStateManager call performs the switch.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace WPFCommonControls.AttachedBehaviors
{
    public class VisualStateBindingBehavior : Behavior<FrameworkElement>
    {
        private FrameworkElement _attachedElement;

        public static readonly DependencyProperty ControlTemplateElementProperty =
            DependencyProperty.Register("ControlTemplateElement", typeof (bool), typeof (VisualStateBindingBehavior), new PropertyMetadata(false));

        public static readonly DependencyProperty TrueStateProperty =
            DependencyProperty.Register("TrueState", typeof (string), typeof (VisualStateBindingBehavior), new PropertyMetadata(""));

        public static readonly DependencyProperty FalseStateProperty =
            DependencyProperty.Register("FalseState", typeof(string), typeof(VisualStateBindingBehavior), new PropertyMetadata(""));

        public static readonly DependencyProperty TrueConditionProperty =
            DependencyProperty.Register("TrueCondition", typeof(bool), typeof(VisualStateBindingBehavior), new PropertyMetadata(false, OnTrueConditionChanged, CoerceTrueCondition));

        protected override void OnAttached()
        {
            _attachedElement = AssociatedObject;
            _attachedElement.Loaded += _attachedElement_Loaded;
        }

        private void _attachedElement_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateVisualState(TrueCondition);
        }

        private void UpdateVisualState(bool condition)
        {
            if( _attachedElement == null )
                return;

            // When false, the states come from the element's own visual state groups and
            // transitions play. When true, GoToState uses the states of the control's template
            // without transitions.
            if( !ControlTemplateElement )
                VisualStateManager.GoToElementState(_attachedElement, condition ? TrueState : FalseState, true);
            else
                VisualStateManager.GoToState(_attachedElement, condition ? TrueState : FalseState, false);
        }

        #region Property Wrappers

        public bool ControlTemplateElement
        {
            get { return (bool) GetValue(ControlTemplateElementProperty); }
            set { SetValue(ControlTemplateElementProperty, value); }
        }

        public string TrueState
        {
            get { return (string)GetValue(TrueStateProperty); }
            set { SetValue(TrueStateProperty, value); }
        }

        public string FalseState
        {
            get { return (string)GetValue(FalseStateProperty); }
            set { SetValue(FalseStateProperty, value); }
        }

        public bool TrueCondition
        {
            get { return (bool)GetValue(TrueConditionProperty); }
            set { SetValue(TrueConditionProperty, value); }
        }

        #endregion

        #region Property Callbacks

        /// <summary>
        /// Does nothing, because the state change is made in CoerceTrueCondition.
        /// </summary>
        private static void OnTrueConditionChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Returns the value unchanged, so coercion serves only to update the visual state. The
        /// incoming value is passed directly because the property still reports the old one during
        /// coercion.
        /// </summary>
        private static object CoerceTrueCondition(DependencyObject sender, object value)
        {
            var owner = (VisualStateBindingBehavior)sender;

            owner.UpdateVisualState((bool)value);

            return value;
        }

        #endregion
    }
}
