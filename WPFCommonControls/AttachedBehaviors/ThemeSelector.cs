using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using WPFCommonControls.Interfaces;

namespace WPFCommonControls.AttachedBehaviors
{
    /// <summary>
    /// Applies one ThemeDictionary to the attached element. A master picks the first available
    /// theme on load and pushes its themes to an IThemeSelectorHost data context; a slave copies
    /// the host's current theme and, after setup, its theme list.
    /// </summary>
    public class ThemeSelector : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Changes are applied only once the element is attached; before that the callback returns
        /// without touching resources.
        /// </summary>
        public static readonly DependencyProperty CurrentThemeProperty = DependencyProperty.Register("CurrentTheme", typeof(ThemeDictionary), typeof(ThemeSelector), new PropertyMetadata(null, OnCurrentThemeChanged));
        public static readonly DependencyProperty AvailableThemesProperty = DependencyProperty.Register("AvailableThemes", typeof(ObservableCollection<ThemeDictionary>), typeof(ThemeSelector), new PropertyMetadata(null));
        private FrameworkElement _attachedElement;
        private IThemeSelectorHost _themeSelectorHost;

        /// <summary>
        /// Only read when the element loads and when the host is set up, so changing it afterwards
        /// has no effect on an already set up host.
        /// </summary>
        public bool IsSlaveSelector { get; set; }

        public ThemeSelector()
        {
            AvailableThemes = new ObservableCollection<ThemeDictionary>();
        }

        protected override void OnAttached()
        {
            _attachedElement = AssociatedObject;
            _attachedElement.Loaded += _attachedElement_Loaded;
        }
        
        protected override void OnDetaching()
        {
            RemoveThemeSelectorHost();
        }

        /// <summary>
        /// Order matters: the theme is chosen before the host is set up, so a master pushes a
        /// non-null theme (when one exists) and a slave overwrites it with the host's.
        /// </summary>
        void _attachedElement_Loaded(object sender, RoutedEventArgs e)
        {
            // Set current theme to the first element from the available themes
            if (!IsSlaveSelector)
                CurrentTheme = AvailableThemes.FirstOrDefault();

            // Apply theme information to attached object and remove old theme, also when the
            // theme set in markup is unchanged and so raised no change callback
            OnCurrentThemeChanged();

            // If a host element is available, sync themes with it
            SetupThemeSelectorHost();

            // Slave: Sync available themes with host
            if (IsSlaveSelector && _themeSelectorHost != null)
                AvailableThemes = _themeSelectorHost.AvailableThemes;
        }

        /// <summary>
        /// Only unhooks the event; the host reference is kept.
        /// </summary>
        void RemoveThemeSelectorHost()
        {
            if (_themeSelectorHost == null) return;
            _themeSelectorHost.CurrentThemeChanged -= _themeSelectorHost_CurrentThemeChanged;
        }

        /// <summary>
        /// Runs on every Loaded; the handler on the previous host is removed first, so an element
        /// loaded again is subscribed once, to its current host only.
        /// </summary>
        void SetupThemeSelectorHost()
        {
            RemoveThemeSelectorHost();
            // IThemeSelectorHost is an interface the data context of a Window, UserControl, ... can implement to get themable
            _themeSelectorHost = _attachedElement.DataContext as IThemeSelectorHost;

            if (_themeSelectorHost == null)
                return;

            // Slave: Sync current theme with host
            if (IsSlaveSelector)
                CurrentTheme = _themeSelectorHost.CurrentTheme;
            else
            {
                // Master: Set host themes and current theme
                _themeSelectorHost.AvailableThemes = AvailableThemes;
                // Assigning the host may raise CurrentThemeChanged, but the handler is attached
                // afterwards, so this assignment is not echoed back.
                _themeSelectorHost.CurrentTheme = CurrentTheme;
            }

            _themeSelectorHost.CurrentThemeChanged += _themeSelectorHost_CurrentThemeChanged;
        }

        void _themeSelectorHost_CurrentThemeChanged(object sender, EventArgs e)
        {
            CurrentTheme = _themeSelectorHost.CurrentTheme;
        }

        public ThemeDictionary CurrentTheme
        {
            get { return (ThemeDictionary)GetValue(CurrentThemeProperty); }
            set { SetValue(CurrentThemeProperty, value); }
        }
        
        static void OnCurrentThemeChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((ThemeSelector)sender).OnCurrentThemeChanged();
        }

        /// <summary>
        /// Inserting at index 0 places the new theme ahead of any older copy, which the cleanup
        /// below then removes.
        /// </summary>
        void OnCurrentThemeChanged()
        {
            if (_attachedElement == null)
                return;

            // A null theme falls back to the first available one; this reassignment re-enters the
            // callback, and with no themes it stays null and all theme dictionaries are removed.
            if (CurrentTheme == null)
                CurrentTheme = AvailableThemes.FirstOrDefault();

            // Apply theme information to attached object
            if (CurrentTheme != null)
                _attachedElement.Resources.MergedDictionaries.Insert(0, CurrentTheme.ResourceDictionary);

            RemoveAllDictionariesBut(CurrentTheme);
        }

        /// <summary>
        /// Dictionaries are matched by Source only, so any merged dictionary sharing a Source with
        /// an available theme counts as a theme, and two themes with equal Source are
        /// indistinguishable.
        /// </summary>
        void RemoveAllDictionariesBut(ThemeDictionary dictionaryToKeep)
        {
            bool found = false;
            // Materialised with ToList because the loop removes from MergedDictionaries.
            var dictsToRemove = _attachedElement.Resources.MergedDictionaries
                .Where(x => AvailableThemes.Any(y => y.ResourceDictionary.Source == x.Source)).ToList();

            foreach (var dictToRemove in dictsToRemove)
            {
                // Only keep dictionary to keep present in case it is added several times,
                // which is the case when prepending

                if (!found && dictionaryToKeep != null && dictionaryToKeep.ResourceDictionary.Source == dictToRemove.Source)
                    found = true;
                else
                    _attachedElement.Resources.MergedDictionaries.Remove(dictToRemove);
            }
        }

        public ObservableCollection<ThemeDictionary> AvailableThemes
        {
            get { return (ObservableCollection<ThemeDictionary>)GetValue(AvailableThemesProperty); }
            set { SetValue(AvailableThemesProperty, value); }
        }
    }
}
