/*
 * Turns a WPF Color into a "#RRGGBB" string with the alpha digits removed, and parses strings back
 * into a Color, yielding null for any input it cannot handle.
 */
using System;
using System.Collections.Generic;

using System.Windows.Data;
using System.Windows.Media;

namespace WPFCommonControls.Converters
{
    public class NonAlphaHexColorConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Color)
            {
                var color = (Color)value;

                // set the alpha param to full
                color.A = 255;

                // Color is a struct, so forcing alpha to 255 changes only this local copy. It
                // makes the string come out as "#FFRRGGBB", whose alpha pair the next line strips.
                string hexString = color.ToString(); // e.g. "#ff000000"
                hexString = hexString.Remove(1, 2); // removes the alpha param, such as "#ff000000" -> "#000000"

                return hexString;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is string))
                return null;

            try
            {
                // Any format ColorConverter accepts is allowed, and a six-digit "#RRGGBB" string
                // comes back fully opaque. A malformed string throws, and the empty catch turns
                // that into a null result.
                var hexStringToColorValue = ColorConverter.ConvertFromString(value as string);
                if (hexStringToColorValue != null)
                {
                    return (Color)hexStringToColorValue;
                }
            }
            catch (Exception) { }

            return null;
        }
    }
}
