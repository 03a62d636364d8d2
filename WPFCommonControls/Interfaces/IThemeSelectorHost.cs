using System;
using System.Collections.ObjectModel;

namespace WPFCommonControls.Interfaces
{
    /// <summary>
    /// A data context that shares its themes with the ThemeSelector behaviors of its views.
    /// </summary>
    public interface IThemeSelectorHost
    {
        ObservableCollection<ThemeDictionary> AvailableThemes { get; set; }
        ThemeDictionary CurrentTheme { get; set; }
        event EventHandler CurrentThemeChanged;
    }
}
