/*
 * A WPF color picker control: a toggle button opens a popup where the selected Color can be edited
 * as hue, saturation and brightness or as red, green and blue values, chosen from swatches, or
 * sampled from the screen with an eyedropper. Color is the central value: changing it recomputes
 * the component properties under the _shouldUpdateColor guard, while a change to any component
 * rebuilds Color, which then flows back out to the rest. A static list of loaded pickers lets
 * opening one picker close the others. The eyedropper covers every monitor with a topmost window
 * showing a screenshot, updates Color as the pointer moves, shows a magnified grid around the
 * pointer, and on click or Escape closes and raises EyeDropperClosed and ColorSelected.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using WPFCommonControls.Command;
using WPFCommonControls.Resources;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace WPFCommonControls
{
    /// <summary>
    /// The template is expected to supply a ToggleButton named PART_ColorPickerButton and a Popup
    /// named PART_Popup; every lookup here acts only when the cast succeeds, so a template without
    /// them does not throw.
    /// </summary>
    [TemplatePart(Name = "PART_ColorPickerButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    public class ColorPicker : Control
    {
        #region Members

        /// <summary>
        /// Every loaded picker is in this shared list so that opening one can close all the others;
        /// an unloaded picker leaves it, so the list does not keep it alive.
        /// </summary>
        private static readonly ObservableCollection<ColorPicker> Instances = new ObservableCollection<ColorPicker>();
        /// <summary>
        /// Popup found in OnApplyTemplate; it stays null when the template has no PART_Popup, and
        /// each use checks for that.
        /// </summary>
        private Popup _popup;
        /// <summary>
        /// While OnColorChanged copies Color into the component properties this is false, so their
        /// change callbacks do not rebuild Color from a half-updated set of values and overwrite
        /// it.
        /// </summary>
        protected bool _shouldUpdateColor = true;

        #endregion

        #region Constructor

        /// <summary>
        /// Registers all dependency properties; the readonly fields are assigned here, and each
        /// read-only property takes its DependencyProperty from its key right after the key is
        /// registered.
        /// </summary>
        static ColorPicker()
        {
            // Color binds two-way by default, so a binding on it writes picks back without
            // Mode=TwoWay. Change callbacks run only when a value really changes, so until Color
            // first changes, the component properties keep their own registered defaults rather
            // than values derived from Color.
            ColorProperty = DependencyProperty.Register(
                "Color",
                typeof (Color),
                typeof (ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black,
                                              FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));

            IsPickerOpenProperty = DependencyProperty.Register(
                "IsPickerOpen",
                typeof (bool),
                typeof (ColorPicker),
                new FrameworkPropertyMetadata(false, OnIsPickerOpen));

            IsHexColorModeProperty = DependencyProperty.Register(
                "IsHexColorMode",
                typeof (bool),
                typeof (ColorPicker),
                new PropertyMetadata(true));

            ShouldUpdateHueProperty = DependencyProperty.Register(
                "ShouldUpdateHue",
                typeof (bool),
                typeof (ColorPicker),
                new PropertyMetadata(true));

            // The default brush is built once here and used as the metadata default, so every
            // picker shares that one instance.
            AllHuesGradientKey = DependencyProperty.RegisterReadOnly(
                "AllHuesGradient",
                typeof (LinearGradientBrush),
                typeof (ColorPicker),
                new PropertyMetadata(DefaultHueBrush()));
            AllHuesGradientProperty = AllHuesGradientKey.DependencyProperty;

            // Hue, Saturation and Brightness coerce through ConstrainToRange, so any value set is
            // clamped to 0..255 before the change callback sees it.
            HueProperty = DependencyProperty.Register(
                "Hue",
                typeof(int),
                typeof(ColorPicker),
                new PropertyMetadata(0, OnHueChanged, ConstrainToRange));

            SaturationProperty = DependencyProperty.Register(
                "Saturation",
                typeof(int),
                typeof(ColorPicker),
                new PropertyMetadata(0, OnSaturationOrBrightnessChanged, ConstrainToRange));

            BrightnessProperty = DependencyProperty.Register(
                "Brightness",
                typeof(int),
                typeof(ColorPicker),
                new PropertyMetadata(255, OnSaturationOrBrightnessChanged, ConstrainToRange));

            HueColorKey = DependencyProperty.RegisterReadOnly(
                "HueColor",
                typeof(SolidColorBrush),
                typeof(ColorPicker),
                new PropertyMetadata(new SolidColorBrush(Colors.Red)));

            HueColorProperty = HueColorKey.DependencyProperty;

            // Red, Green and Blue share one callback that rebuilds Color from all three channels
            // together.
            RedProperty = DependencyProperty.Register(
                "Red",
                typeof(int),
                typeof(ColorPicker),
                new PropertyMetadata(0, OnRGBChanged, ConstrainToRange));

            GreenProperty = DependencyProperty.Register(
                "Green",
                typeof(int),
                typeof(ColorPicker),
                new PropertyMetadata(0, OnRGBChanged, ConstrainToRange));

            BlueProperty = DependencyProperty.Register(
                "Blue",
                typeof(int),
                typeof(ColorPicker),
                new PropertyMetadata(0, OnRGBChanged, ConstrainToRange));

            // No metadata default; the constructor gives each picker its own swatch list.
            ColorSwatchesProperty = DependencyProperty.Register(
                "ColorSwatches",
                typeof (ObservableCollection<Color>),
                typeof (ColorPicker),
                new PropertyMetadata(null, null));

            // A template set later is pushed straight into the button by
            // OnToggleButtonTemplateChanged.
            ToggleButtonTemplateProperty = DependencyProperty.Register(
                "ToggleButtonTemplate",
                typeof(ControlTemplate),
                typeof(ColorPicker),
                new PropertyMetadata(null, OnToggleButtonTemplateChanged));

            PickerAnimationProperty = DependencyProperty.Register(
                "PickerAnimation",
                typeof (PopupAnimation),
                typeof (ColorPicker),
                new PropertyMetadata(PopupAnimation.Fade));

            // Makes the control look up its default style keyed by its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        public ColorPicker()
        {
            // The list is created per instance here rather than as a metadata default, which would
            // be one collection shared by every picker; being a local value, it also outranks any
            // Style setter for ColorSwatches.
            ColorSwatches = new ObservableCollection<Color>
            {
                Color.FromRgb(255, 255, 255), Color.FromRgb(245, 248, 36), Color.FromRgb(38, 165, 246),
                Color.FromRgb(248, 162, 38), Color.FromRgb(43, 255, 47), Color.FromRgb(246, 38, 38),
                Color.FromRgb(0, 0, 0), Color.FromRgb(246, 248, 125), Color.FromRgb(124, 198, 246),
                Color.FromRgb(248, 197, 123), Color.FromRgb(122, 246, 125), Color.FromRgb(248, 123, 123)
            };
            // Membership in the shared list follows the control's presence in the tree: Loaded
            // adds it and Unloaded removes it.
            Loaded += ColorPicker_Loaded;
            Unloaded += ColorPicker_Unloaded;
        }

        ~ColorPicker()
        {
            Instances.Remove(this);
        }

        #endregion

        #region Events

        public event EventHandler PickerClosed;
        public event EventHandler ColorSelected;
        public event EventHandler EyeDropperOpened;
        public event EventHandler EyeDropperClosed;

        #endregion

        #region Methods

        /// <summary>
        /// Runs each time the control enters the tree. The popup handler is attached only if
        /// OnApplyTemplate has already found PART_Popup; ToggleButtonTemplate is applied here as
        /// well as in OnApplyTemplate and in its change callback.
        /// </summary>
        private void ColorPicker_Loaded(object sender, RoutedEventArgs e)
        {
            Instances.Add(this);
            if (_popup != null)
            {
                // DragCompleted bubbles up from any Thumb inside the popup, so finishing each drag
                // raises ColorSelected once.
                _popup.AddHandler(Thumb.DragCompletedEvent, new RoutedEventHandler(_popup_ThumbDragCompleted));
            }
            if (ToggleButtonTemplate != null)
            {
                if (GetTemplateChild("PART_ColorPickerButton") is ToggleButton btn)
                {
                    btn.Template = ToggleButtonTemplate;
                }
            }
        }

        private void ColorPicker_Unloaded(object sender, RoutedEventArgs e)
        {
            Instances.Remove(this);
            if (_popup != null)
            {
                // RemoveHandler matches the delegate by target and method, so this fresh delegate
                // detaches the one added in Loaded.
                _popup.RemoveHandler(Thumb.DragCompletedEvent, new RoutedEventHandler(_popup_ThumbDragCompleted));
            }
        }

        /// <summary>
        /// Called when A tool part is Applied to the VisualTree. When the Visual Tree of the Application is build this Method 
        /// is called.
        /// </summary>
        /// <remarks>
        /// At this point the tool template parts can be grab from the VisualTree and initialized.
        /// </remarks>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (ToggleButtonTemplate != null)
            {
                if (GetTemplateChild("PART_ColorPickerButton") is ToggleButton btn)
                {
                    btn.Template = ToggleButtonTemplate;
                }
            }
            _popup = GetTemplateChild("PART_Popup") as Popup;
            if (_popup == null) return;
            // Makes the popup its own focus scope, so focus inside it is tracked apart from the
            // window's.
            _popup.SetValue(FocusManager.IsFocusScopeProperty, true);
            // WPF consults this callback only when the popup's Placement is Custom.
            _popup.CustomPopupPlacementCallback = PlacePopup;
        }

        private void _popup_ThumbDragCompleted(object sender, RoutedEventArgs args)
        {
            OnColorSelected();
        }

        /// <summary>
        /// Offers two placements relative to the target's top-left corner, both centred
        /// horizontally and shifted 2 to the left; WPF tries them in order and falls back to the
        /// second when the first does not fit on screen. Example: target 40x20 and popup 200x300
        /// give x = (40 - 200) / 2 - 2 = -82; the first puts the popup's top at y = 10, the
        /// target's middle, the second at y = -(300 + 10) = -310, so the popup ends 10 above the
        /// target.
        /// </summary>
        public CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            var primaryPlace = new CustomPopupPlacement(
                new Point((targetSize.Width - popupSize.Width) / 2 - 2, targetSize.Height / 2),
                PopupPrimaryAxis.Vertical);

            var secondPlace = new CustomPopupPlacement(
                new Point((targetSize.Width - popupSize.Width) / 2 - 2, -(popupSize.Height + targetSize.Height / 2)),
                PopupPrimaryAxis.Vertical);

            CustomPopupPlacement[] placements = { primaryPlace, secondPlace };
            return placements;
        }
        #endregion

        #region Dependency Properties
        /// <summary>
        ///     The color property
        /// </summary>
        public static readonly DependencyProperty ColorProperty;

        /// <summary>
        /// Gets or sets the color of the control.
        /// </summary>
        /// <value>The color.</value>
        public Color Color
        {
            get { return (Color) GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// The static callback casts the sender and forwards to the instance method, which
        /// subclasses may override.
        /// </summary>
        private static void OnColorChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)sender).OnColorChanged();
        }

        /// <summary>
        /// Pushes a new Color out to the component properties. The guard is lowered first so each
        /// component's callback skips UpdateColorWithHSB and OnRGBChanged; otherwise setting
        /// Saturation would rebuild Color from the old Hue and Brightness with alpha forced to 255.
        /// With ShouldUpdateHue false, Hue keeps its value, so a drag that reaches all-zero or
        /// all-255 channels does not reset it.
        /// </summary>
        protected virtual void OnColorChanged()
        {
            _shouldUpdateColor = false;
            var hsb = HSBColor.FromColor(Color);
            Saturation = Convert.ToInt16(hsb.S);
            Brightness = Convert.ToInt16(hsb.B);
            if (ShouldUpdateHue)
            {
                // Setting Hue still runs OnHueChanged, which with the guard down only refreshes
                // HueColor; the UpdateHueColor call below covers the case where Hue did not change
                // or was skipped.
                Hue = Convert.ToInt16(hsb.H);
            }
            Red = Color.R;
            Green = Color.G;
            Blue = Color.B;
            _shouldUpdateColor = true;
            // Only HueColor is refreshed; Color keeps the value set, alpha included, rather than
            // being rebuilt from the rounded Hue, Saturation and Brightness.
            UpdateHueColor();
        }

        /// <summary>
        /// Gets or sets a value indicating whether this IsPickerOpen.
        /// </summary>
        /// <value><c>true</c> if the picker popup is open; otherwise, <c>false</c>.</value>
        public static readonly DependencyProperty IsPickerOpenProperty;

        public bool IsPickerOpen
        {
            get { return (bool) GetValue(IsPickerOpenProperty); }
            set { SetValue(IsPickerOpenProperty, value); }
        }

        /// <summary>
        /// Runs only on a real change: opening closes every other loaded picker, and closing raises
        /// PickerClosed, so each picker closed by another's opening raises its own PickerClosed.
        /// </summary>
        private static void OnIsPickerOpen(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue)
            {
                ((ColorPicker) sender).CloseAllOtherPickers();
            }
            else
            {
                ((ColorPicker) sender).OnPickerClosed();
            }
        }

        /// <summary>
        /// IsHexColorMode and PickerAnimation have no change callbacks here; they only store a
        /// value for whatever reads them.
        /// </summary>
        public static readonly DependencyProperty IsHexColorModeProperty;

        public bool IsHexColorMode
        {
            get { return (bool)GetValue(IsHexColorModeProperty); }
            set { SetValue(IsHexColorModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the hue
        /// should be updated when the color changes.
        /// </summary>
        /// <remarks>
        /// The hue should not be updated when the user is
        /// dragging a slider and it reached 0 intensity on
        /// all channels (and the same with 255 intensity 
        /// in all channels).
        /// </remarks>
        public static readonly DependencyProperty ShouldUpdateHueProperty;

        public bool ShouldUpdateHue
        {
            get { return (bool)GetValue(ShouldUpdateHueProperty); }
            set { SetValue(ShouldUpdateHueProperty, value); }
        }

        /// <summary>
        /// A gradient with all the available hues
        /// </summary>
        public static readonly DependencyPropertyKey AllHuesGradientKey;

        public static readonly DependencyProperty AllHuesGradientProperty;

        public LinearGradientBrush AllHuesGradient
        {
            get { return (LinearGradientBrush)GetValue(AllHuesGradientProperty); }
            private set { SetValue(AllHuesGradientProperty, value); }
        }

        /// <summary>
        /// Builds 52 stops for hues 0, 5, ..., 255 at full saturation and brightness. Offsets fall
        /// by 0.0196078431372549 per step, from 1.0 at hue 0 to about 0 at i = 51, hue 255. The 90
        /// degree angle runs the gradient vertically from offset 0 at the top to 1 at the bottom,
        /// which puts hue 0 at the bottom.
        /// </summary>
        private static LinearGradientBrush DefaultHueBrush()
        {
            var stops = new GradientStopCollection();

            for (var i = 0; i <= 51; i++)
            {
                var hue = i * 5;
                var realColor = new HSBColor(hue, 255, 255).Color;
                stops.Add(new GradientStop(
                              Color.FromArgb(
                                  realColor.A,
                                  realColor.R,
                                  realColor.G,
                                  realColor.B),
                              1.0 - (i * 0.0196078431372549)
                              ));
            }
            return new LinearGradientBrush(stops, 90);
        }

        /// <summary>
        /// Gets or sets the hue.
        /// </summary>
        /// <remarks>
        /// This property represents the hue of the selected color, and is in the range from 0 to 255
        /// </remarks>
        /// <value>The hue.</value>
        public static readonly DependencyProperty HueProperty;

        public int Hue
        {
            get { return (int) GetValue(HueProperty); }
            set { SetValue(HueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the saturation.
        /// </summary>
        /// <value>The saturation.</value>
        public static readonly DependencyProperty SaturationProperty;

        public int Saturation
        {
            get { return (int) GetValue(SaturationProperty); }
            set { SetValue(SaturationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brightness.
        /// </summary>
        /// <value>The brightness.</value>
        public static readonly DependencyProperty BrightnessProperty;

        public int Brightness
        {
            get { return (int) GetValue(BrightnessProperty); }
            set { SetValue(BrightnessProperty, value); }
        }

        private static void OnHueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)sender).OnHueChanged();
        }

        /// <summary>
        /// Unlike saturation and brightness, a hue change refreshes HueColor even while the guard
        /// is down, since that brush depends only on Hue.
        /// </summary>
        protected void OnHueChanged()
        {           
            if (_shouldUpdateColor)
            {
                UpdateColorWithHSB();
            }
            UpdateHueColor();
        }

        private static void OnSaturationOrBrightnessChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)sender).OnSaturationOrBrightnessChanged();
        }

        /// <summary>
        /// With the guard up, rebuilds Color from the three HSB values; while OnColorChanged is
        /// writing them it does nothing.
        /// </summary>
        private void OnSaturationOrBrightnessChanged()
        {
            if (_shouldUpdateColor)
            {
                UpdateColorWithHSB();
            }
        }

        /// <summary>
        /// The color for the current hue.
        /// </summary>
        public static readonly DependencyPropertyKey HueColorKey;

        public static readonly DependencyProperty HueColorProperty;

        public SolidColorBrush HueColor
        {
            get { return (SolidColorBrush)GetValue(HueColorProperty); }
            private set { SetValue(HueColorKey, value); }
        }

        /// <summary>
        /// Rebuilds Color from Hue, Saturation and Brightness with alpha fixed at 0xFF, so an HSB
        /// edit drops any transparency Color had. Setting Color runs OnColorChanged, which writes
        /// the components back under the guard, so that write does not come back here.
        /// </summary>
        protected virtual void UpdateColorWithHSB()
        {
            var color = new HSBColor(Hue, Saturation, Brightness).Color;
            var mediaColor = Color.FromArgb(0xFF, color.R, color.G, color.B);
            // Set the color.
            Color = mediaColor;
        }

        /// <summary>
        /// A new brush for the pure hue at full saturation and brightness, independent of the
        /// selected color's saturation and brightness.
        /// </summary>
        private void UpdateHueColor()
        {
            HueColor = new SolidColorBrush(new HSBColor(Hue, 255, 255).Color.ConvertToMediaColor());
        }

        /// <summary>
        /// Gets or sets the red.
        /// </summary>
        /// <value>The red.</value>
        public static readonly DependencyProperty RedProperty;

        public int Red
        {
            get { return (int) GetValue(RedProperty); }
            set { SetValue(RedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the green.
        /// </summary>
        /// <value>The green.</value>
        public static readonly DependencyProperty GreenProperty;

        public int Green
        {
            get { return (int) GetValue(GreenProperty); }
            set { SetValue(GreenProperty, value); }
        }

        /// <summary>
        /// Gets or sets the blue.
        /// </summary>
        /// <value>The blue.</value>
        public static readonly DependencyProperty BlueProperty;

        public int Blue
        {
            get { return (int) GetValue(BlueProperty); }
            set { SetValue(BlueProperty, value); }
        }

        private static void OnRGBChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)sender).OnRGBChanged();
        }

        /// <summary>
        /// With the guard up, rebuilds Color from the three channels; FromRgb sets alpha to 255,
        /// and the byte casts cannot overflow because each channel was already clamped. Example:
        /// Red set to 300 is stored as 255 and gives a red channel of 255.
        /// </summary>
        private void OnRGBChanged()
        {
            if (_shouldUpdateColor)
            {
                Color = Color.FromRgb((byte)Red, (byte)Green, (byte)Blue);
            }
        }

        /// <summary>
        /// Coerce callback for all six component properties: it clamps the value before it is
        /// stored, so -5 becomes 0 and 300 becomes 255. The cast relies on the value being an int,
        /// the registered type.
        /// </summary>
        protected static object ConstrainToRange(DependencyObject sender, object value)
        {
            return Math.Min(255, Math.Max(0, (int)value));
        }

        /// <summary>
        /// Gets or sets the color swatches.
        /// </summary>
        /// <value>A collection of colors.</value>
        public static readonly DependencyProperty ColorSwatchesProperty;

        public ObservableCollection<Color> ColorSwatches
        {
            get { return (ObservableCollection<Color>) GetValue(ColorSwatchesProperty); }
            set { SetValue(ColorSwatchesProperty, value); }
        }

        /// <summary>
        /// The custom ControlTemplate for the toggle button
        /// </summary>
        public static readonly DependencyProperty ToggleButtonTemplateProperty;

        public ControlTemplate ToggleButtonTemplate
        {
            get { return (ControlTemplate)GetValue(ToggleButtonTemplateProperty); }
            set { SetValue(ToggleButtonTemplateProperty, value); }
        }

        private static void OnToggleButtonTemplateChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)sender).OnToggleButtonTemplateChanged();
        }

        /// <summary>
        /// Before a template is applied GetTemplateChild finds nothing, so nothing happens here and
        /// OnApplyTemplate assigns the template later.
        /// </summary>
        private void OnToggleButtonTemplateChanged()
        {
            if (GetTemplateChild("PART_ColorPickerButton") is ToggleButton btn)
            {
                btn.Template = ToggleButtonTemplate;
            }
        }

        public static readonly DependencyProperty PickerAnimationProperty;

        public PopupAnimation PickerAnimation
        {
            get { return (PopupAnimation)GetValue(PickerAnimationProperty); }
            set { SetValue(PickerAnimationProperty, value); }
        }

        /// <summary>
        /// The event raisers pass empty EventArgs; handlers read the picked value from Color.
        /// </summary>
        private void OnPickerClosed()
        {
            if (PickerClosed != null) PickerClosed(this, new EventArgs());
        }

        private void OnColorSelected()
        {
            if (ColorSelected != null) ColorSelected(this, new EventArgs());
        }

        private void OnEyeDropperOpened()
        {
            if (EyeDropperOpened != null) EyeDropperOpened(this, new EventArgs());
        }

        private void OnEyeDropperClosed()
        {
            if (EyeDropperClosed != null) EyeDropperClosed(this, new EventArgs());
        }

        /// <summary>
        /// Bounds are screen pixels as reported by Windows Forms; the result sizes the eyedropper
        /// window and the screen capture.
        /// </summary>
        private Rect AllMonitorExtents()
        {
            var screens = System.Windows.Forms.Screen.AllScreens;
            // The smallest rectangle holding every screen. Two 1920x1080 screens side by side at
            // (0,0) and (1920,0) give Rect(0, 0, 3840, 1080).
            var allMonitorExtents = new Rect(
                screens.Min(x => x.Bounds.Left),
                screens.Min(x => x.Bounds.Top),
                screens.Max(x => x.Bounds.Right) - screens.Min(x => x.Bounds.Left),
                screens.Max(x => x.Bounds.Bottom) - screens.Min(x => x.Bounds.Top));
            return allMonitorExtents;
        }

        /// <summary>
        /// ToList copies the other pickers first, so the loop runs over a fixed list even if a
        /// PickerClosed handler changes the shared collection.
        /// </summary>
        private void CloseAllOtherPickers()
        {
            Instances.Where(x => !Equals(x, this)).ToList().ForEach(y => y.IsPickerOpen = false);
        }

        /// <summary>
        /// A swatch pick sets Color, which runs OnColorChanged to update the components, and then
        /// raises ColorSelected.
        /// </summary>
        private void SelectColor(Color color)
        {
            Color = color;
            OnColorSelected();
        }

        private ICommand _selectColorCommand;

        /// <summary>
        /// Created on first access and reused; it can always execute, and its parameter is typed as
        /// Color.
        /// </summary>
        public ICommand SelectColorCommand
        {
            get
            {
                return _selectColorCommand ?? (_selectColorCommand = new RelayCommand<Color>(SelectColor, x => true));
            }
        }

        /// <summary>
        /// Color from before the eyedropper opened, put back when Escape cancels.
        /// </summary>
        private Color _previousColor;

        /// <summary>
        /// Full-screen window that exists only while the eyedropper runs; FrozenWindowClosed clears
        /// this and the next three fields.
        /// </summary>
        private Window _frozenWindow;

        /// <summary>
        /// Screenshot of all monitors taken when the eyedropper starts; colors and the magnified
        /// view are read from it rather than from the live screen, and it is disposed when the
        /// window closes.
        /// </summary>
        System.Drawing.Bitmap _screenBitmap;

        private Image _screenCopy;

        private EyeDropperMagnifier _eyeDropperMagnifier;

        /// <summary>
        /// Closes the popup, covers every monitor with a borderless topmost window and shows a
        /// screenshot in it, so the screen appears frozen while the pointer is tracked. The cursor
        /// is hidden, and the magnifier starts hidden and is made visible only after
        /// UpdateMagnifier has placed it at the pointer, so it never shows at a stale spot.
        /// </summary>
        private void StartEyeDropper()
        {
            // Closing the popup runs OnIsPickerOpen, which raises PickerClosed if the popup was
            // open.
            IsPickerOpen = false;
            var allMonitorExtents = AllMonitorExtents();
            _frozenWindow = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Topmost = true,
                ShowInTaskbar = false,
                Left = allMonitorExtents.Left,
                Top = allMonitorExtents.Top,
                Width = allMonitorExtents.Width,
                Height = allMonitorExtents.Height,
                DataContext = this,
                Cursor = System.Windows.Input.Cursors.None
            };
            _frozenWindow.Focus();
            _frozenWindow.KeyUp += _frozenWindow_KeyUp;
            _frozenWindow.MouseMove += FrozenWindowMouseMove;
            _frozenWindow.PreviewMouseLeftButtonUp += FrozenWindowPreviewMouseLeftButtonUp;
            _frozenWindow.Closed += FrozenWindowClosed;
            var canvas = new Canvas();
            _screenBitmap = NativeMethods.GetBitmapFromScreen(allMonitorExtents);
            _screenCopy = new Image { Source = _screenBitmap.ConvertToImageSource() };
            canvas.Children.Add(_screenCopy);
            _eyeDropperMagnifier = new EyeDropperMagnifier { Visibility = Visibility.Hidden };
            canvas.Children.Add(_eyeDropperMagnifier);
            _frozenWindow.Content = canvas;
            // Saved before Show, before any mouse move in the new window can change Color.
            _previousColor = Color;
            _frozenWindow.Show();
            UpdateMagnifier();
            _eyeDropperMagnifier.Visibility = Visibility.Visible;
            OnEyeDropperOpened();
        }

        private void _frozenWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Escape cancels; other keys are ignored.
            if (e.Key == Key.Escape)
            {
                // The color is restored first, because Close runs FrozenWindowClosed straight away,
                // which raises EyeDropperClosed and ColorSelected.
                Color = _previousColor;
                _frozenWindow.Close();
            }
        }

        /// <summary>
        /// Each pointer move samples the screenshot at the pointer and makes that the selected
        /// Color, so the component properties and any bindings follow the pointer live.
        /// </summary>
        private void FrozenWindowMouseMove(object sender, MouseEventArgs e)
        {
            var position = NativeMethods.GetMousePosition(_frozenWindow);
            var color = NativeMethods.GetColorOfBitmapAt(_screenBitmap, position);
            Color = color;
            UpdateMagnifier();
        }

        private void UpdateMagnifier()
        {
            var position = NativeMethods.GetMousePosition(_frozenWindow);

            // Places the magnifier's top-left corner 72 units above and to the left of the
            // pointer.
            Canvas.SetLeft(_eyeDropperMagnifier, position.X - 72);
            Canvas.SetTop(_eyeDropperMagnifier, position.Y - 72);

            // Crops a 9x9 block centred on the rounded pointer position: with the pointer at (100,
            // 50) it spans x 96..104 and y 46..54.
            var screenShot = new Rect(Convert.ToInt16(position.X) - 4, Convert.ToInt16(position.Y) - 4, 9, 9);
            var bigImage = ImageTools.CropImage(_screenBitmap, screenShot);
            // Nearest-neighbour scaling to 150x150 turns each source pixel into a sharp block
            // about 150 / 9 = 16.7 pixels wide, so single pixels stay distinct.
            var scaledImage = ImageTools.ResizeImage(
                bigImage, 150, 150,
                System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor);
            var withGrid = ImageTools.DrawGridOnImage(scaledImage, 16, System.Drawing.Color.Gray, true);
            _eyeDropperMagnifier.Part_ImageHost.Source = withGrid.ConvertToImageSource();
            // The three intermediate bitmaps are locals, disposed only after the last one has been
            // converted for display.
            bigImage.Dispose();
            scaledImage.Dispose();
            withGrid.Dispose();
        }

        /// <summary>
        /// Releasing the left button accepts the color already set by the last mouse move; closing
        /// hands off to FrozenWindowClosed.
        /// </summary>
        private void FrozenWindowPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _frozenWindow.Close();
        }

        /// <summary>
        /// Detaches all four handlers and releases the screenshot before raising the events, so
        /// their handlers see the eyedropper fully torn down. Color is not changed here: it is the
        /// last sampled color, or the previous one after Escape.
        /// </summary>
        private void FrozenWindowClosed(object sender, EventArgs e)
        {
            _frozenWindow.KeyUp -= _frozenWindow_KeyUp;
            _frozenWindow.MouseMove -= FrozenWindowMouseMove;
            _frozenWindow.PreviewMouseLeftButtonUp -= FrozenWindowPreviewMouseLeftButtonUp;
            _frozenWindow.Closed -= FrozenWindowClosed;
            _eyeDropperMagnifier = null;
            _screenBitmap.Dispose();
            _screenBitmap = null;
            _screenCopy = null;
            _frozenWindow = null;
            OnEyeDropperClosed();
            // This is raised on every close, including one made with Escape, which has already
            // put the previous color back.
            OnColorSelected();
        }

        private ICommand _startEyeDropperCommand;
        /// <summary>
        /// Created on first access and reused; it can always execute and takes no parameter.
        /// </summary>
        public ICommand StartEyeDropperCommand
        {
            get
            {
                return _startEyeDropperCommand ?? (_startEyeDropperCommand = new RelayCommand(StartEyeDropper, () => true));
            }
        }
        #endregion
    }
}
