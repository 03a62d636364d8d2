/*
 * Hosts exactly one of several candidate child elements, chosen per user and remembered across
 * runs, for design experiments. On Loaded it reads a stored variation name from the current user's
 * registry under Software\ObsaDex\ProductName\ProductVersion. If no child matches that name, it
 * draws one at random, weighted by each child's VariationChance attached property, and writes that
 * child's VariationName back. The chosen element becomes the control's only visual child, and
 * measure and arrange size it to its own desired size. ProductName, ProductVersion and
 * ExperimentName must be set by Loaded, since they form the registry path and value name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

using Microsoft.Win32;

namespace WPFCommonControls
{
    /// <summary>
    /// ContentProperty puts child elements written inside the tag in XAML straight into Variations.
    /// </summary>
    [DefaultProperty("Variations")]
    [ContentProperty("Variations")]
    public class DesignVariationTester : FrameworkElement
    {
        /// <summary>
        /// The single element hosted as the visual child; it is null before Loaded or when no
        /// variation was chosen.
        /// </summary>
        private FrameworkElement _designVariationToDisplay;

        public DesignVariationTester()
        {
            // Assigned here so each instance gets its own collection; the dependency property
            // default is null.
            Variations = new ObservableCollection<FrameworkElement>();

            Loaded += DesignVariationTester_Loaded;
        }

        private void DesignVariationTester_Loaded(object sender, RoutedEventArgs e)
        {
            // A reload picks again, so the variation shown before is removed first.
            RemoveVisualChild(_designVariationToDisplay);
            // By Loaded, the XAML-set properties and the Variations children are in place, which
            // the registry lookup and the draw need.
            _designVariationToDisplay = GetDesignVariationToDisplay();
            AddVisualChild(_designVariationToDisplay);
            // The child has changed, so the cached measure from the previous child no longer
            // applies.
            InvalidateMeasure();
        }

        private FrameworkElement GetDesignVariationToDisplay()
        {
            var designVariationInRegistry = LookupDesignVariationInRegistry();
            if (designVariationInRegistry != null)
                return designVariationInRegistry;

            var randomDesignVariation = GetRandomDesignVariation();
            StoreDesignVariation(randomDesignVariation);
            return randomDesignVariation;
        }

        /// <summary>
        /// Walks the key chain read-only, and any missing key throws from GetRegistryKey rather
        /// than yielding null. It returns null when the value is absent, is not a string, or names
        /// no current variation.
        /// </summary>
        private FrameworkElement LookupDesignVariationInRegistry()
        {
            using (RegistryKey softwareKey = GetRegistryKey("Software"))
            using (RegistryKey obsaDexKey = GetRegistryKey(softwareKey, "ObsaDex"))
            using (RegistryKey productKey = GetRegistryKey(obsaDexKey, ProductName))
            using (RegistryKey productVersionKey = GetRegistryKey(productKey, ProductVersion))
            {
                string keyName = "DesignVariant" + ExperimentName;
                var regKeyValue = productVersionKey.GetValue(keyName);
                if (regKeyValue == null)
                    return null;

                var regValueKind = productVersionKey.GetValueKind(keyName);
                if (regValueKind != RegistryValueKind.String)
                    return null;

                // Matching is an exact string comparison. A stored name no longer present in
                // Variations yields null, and GetDesignVariationToDisplay then draws and stores a
                // fresh one.
                return GetVariantWithName((string)regKeyValue);
            }
        }

        private void StoreDesignVariation(FrameworkElement designVariation)
        {
            // Only the innermost key is opened writable, because SetValue needs write access only
            // on the key that receives the value.
            using (RegistryKey softwareKey = GetRegistryKey("Software"))
            using (RegistryKey obsaDexKey = GetRegistryKey(softwareKey, "ObsaDex"))
            using (RegistryKey productKey = GetRegistryKey(obsaDexKey, ProductName))
            using (RegistryKey productVersionKey = GetRegistryKey(productKey, ProductVersion, true))
            {
                string keyName = "DesignVariant" + ExperimentName;
                // Written as a string value, which is the only kind
                // LookupDesignVariationInRegistry accepts when reading it back.
                productVersionKey.SetValue(keyName, GetVariationName(designVariation));
                productVersionKey.Close();
            }
        }

        private FrameworkElement GetRandomDesignVariation()
        {
            if (Variations.Count <= 0)
                return null;

            // Chances are doubles, so each is scaled by a power of ten to turn them into whole
            // numbers. For example, chances 0.5, 0.25 and 0.25 with two decimal places give a
            // scalar of 100 and a randomMaximum of 100.
            var maxDecimalPlaces = Variations.Max(x => GetVariationChance(x).NumberOfDecimalPlaces());
            var randomScalar = Math.Pow(10, maxDecimalPlaces);
            int randomMaximum = Convert.ToInt32(Variations.Sum(x => GetVariationChance(x) * randomScalar));
            Random r = new Random(DateTime.Now.Millisecond);
            // Next's upper bound is exclusive, so randomValue lies in [0, randomMaximum).
            var randomValue = r.Next(0, randomMaximum);
            FrameworkElement chosenDesignVariation = null;
            var currentMinValue = 0;

            foreach (var designVariation in Variations)
            {
                // Each variation owns the half-open range [currentMinValue, max) sized by its
                // scaled chance. With the example above, the ranges are [0,50), [50,75) and
                // [75,101), so a draw of 60 picks the second.
                var designVariationMaxValue = currentMinValue +
                    Convert.ToInt32(GetVariationChance(designVariation)* randomScalar);

                //for the last element, increase its max value by 1 because rounding errors
                if (Equals(Variations.Last(), designVariation))
                    designVariationMaxValue++;

                // The loop does not break, so currentMinValue keeps advancing. The ranges are
                // contiguous and never overlap, so at most one variation matches.
                if (randomValue >= currentMinValue && randomValue < designVariationMaxValue)
                    chosenDesignVariation = designVariation;

                currentMinValue = designVariationMaxValue;
            }

            return chosenDesignVariation;
        }

        private FrameworkElement GetVariantWithName(string variantName)
        {
            return Variations.FirstOrDefault(x => GetVariationName(x) == variantName);
        }

        /// <summary>
        /// Opens subkeys of HKEY_CURRENT_USER, so the stored choice is separate for each Windows
        /// user.
        /// </summary>
        private static RegistryKey GetRegistryKey(string keyName, bool writable = false)
        {
            return GetRegistryKey(Registry.CurrentUser, keyName, writable);
        }

        /// <summary>
        /// Throws a plain Exception instead of returning null when the parent is null, the name is
        /// null or empty, or the subkey does not exist. Callers therefore always receive an open
        /// key.
        /// </summary>
        private static RegistryKey GetRegistryKey(RegistryKey parentKey, string keyName, bool writable = false)
        {
            if(parentKey == null)
            {
                throw new Exception("DesignVariationTester: Parent key not set.");
            }

            if (string.IsNullOrEmpty(keyName))
            {
                throw new Exception("DesignVariationTester: " + keyName + " not set.");
            }

            var openedParentKey = parentKey.OpenSubKey(keyName, writable);

            if (openedParentKey == null)
            {
                throw new Exception("DesignVariationTester: " + keyName + " registry key missing.");
            }

            return openedParentKey;
        }

        /// <summary>
        /// ProductName and ProductVersion name registry subkeys that must already exist under
        /// Software\ObsaDex, or the lookup throws.
        /// </summary>
        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        /// <summary>
        /// Appended to "DesignVariant" to form the registry value name, so different experiments
        /// under one product version keep separate choices.
        /// </summary>
        public string ExperimentName { get; set; }

        public static readonly DependencyProperty VariationsProperty = DependencyProperty.Register(
            "Variations", typeof (ObservableCollection<FrameworkElement>), typeof (DesignVariationTester), new PropertyMetadata(null));
        public ObservableCollection<FrameworkElement> Variations
        {
            get { return (ObservableCollection<FrameworkElement>) GetValue(VariationsProperty); }
            set { SetValue(VariationsProperty, value); }
        }

        /// <summary>
        /// Set on each child in Variations; this is the name stored in the registry and matched on
        /// later loads. It defaults to an empty string.
        /// </summary>
        public static readonly DependencyProperty VariationNameProperty = DependencyProperty.RegisterAttached(
            "VariationName", typeof(string), typeof(DesignVariationTester), new FrameworkPropertyMetadata(""));
        public static string GetVariationName(DependencyObject d)
        {
            return (string)d.GetValue(VariationNameProperty);
        }
        public static void SetVariationName(DependencyObject d, string value)
        {
            d.SetValue(VariationNameProperty, value);
        }

        /// <summary>
        /// The relative weight of a child in the random draw. Children that leave it unset default
        /// to 1.0, so they weigh equally.
        /// </summary>
        public static readonly DependencyProperty VariationChanceProperty = DependencyProperty.RegisterAttached(
            "VariationChance", typeof(double), typeof(DesignVariationTester), new FrameworkPropertyMetadata(1.0));
        public static double GetVariationChance(DependencyObject d)
        {
            return (double)d.GetValue(VariationChanceProperty);
        }
        public static void SetVariationChance(DependencyObject d, double value)
        {
            d.SetValue(VariationChanceProperty, value);
        }

        /// <summary>
        /// There is at most one visual child, so the index is not consulted.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _designVariationToDisplay;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                if (_designVariationToDisplay != null)
                    return 1;

                return 0;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var width = 0.0;
            var height = 0.0;

            if (_designVariationToDisplay != null)
            {
                _designVariationToDisplay.Measure(availableSize);
                width = Math.Max(width, _designVariationToDisplay.DesiredSize.Width);
                height = Math.Max(height, _designVariationToDisplay.DesiredSize.Height);
            }

            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var width = 0.0;
            var height = 0.0;

            if (_designVariationToDisplay != null)
            {
                // The child is placed at the origin at its desired size rather than stretched to
                // finalSize, and that same size is reported back.
                _designVariationToDisplay.Arrange(new Rect(new Point(), _designVariationToDisplay.DesiredSize));
                width = Math.Max(width, _designVariationToDisplay.DesiredSize.Width);
                height = Math.Max(height, _designVariationToDisplay.DesiredSize.Height);
            }

            return new Size(width, height);
        }


    }
}
