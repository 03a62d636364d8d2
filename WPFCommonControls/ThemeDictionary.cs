using System.Windows;

namespace WPFCommonControls
{
    /// <summary>
    /// One theme a ThemeSelector can apply: the resource dictionary it merges into the element.
    /// </summary>
    public class ThemeDictionary
    {
        public ResourceDictionary ResourceDictionary { get; set; }
    }
}
