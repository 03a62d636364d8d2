/*
 * Converts between RGB and this 0..255 hue, saturation and brightness model: FromRgb maps a colour
 * in, and Color maps back to a GDI+ colour by picking one of six hue sectors.
 */
using System;

namespace WPFCommonControls
{
    /// <summary>
    /// A colour as hue, saturation and brightness, each on a 0..255 scale. Hue runs once round the
    /// colour wheel, so 0 and 255 are both red; saturation 0 is a grey of the brightness.
    /// </summary>
    public struct HSBColor
    {
        public HSBColor(double h, double s, double b)
        {
            H = h;
            S = s;
            B = b;
        }

        public double H { get; }
        public double S { get; }
        public double B { get; }

        public static HSBColor FromColor(System.Windows.Media.Color color)
        {
            return FromRgb(color.R, color.G, color.B);
        }

        public static HSBColor FromRgb(int r, int g, int b)
        {
            int max = Math.Max(r, Math.Max(g, b));
            int min = Math.Min(r, Math.Min(g, b));
            double delta = max - min;
            // A grey has no hue: (80, 80, 80) gives delta 0 and so (0, 0, 80).
            if (delta == 0)
                return new HSBColor(0, 0, max);

            // The sector runs 0..6, two per primary: pure green (0, 255, 0) gives 2 + 0 = 2, so H
            // = 2 * 255 / 6 = 85.
            double sector;
            if (max == r)
                sector = (g - b) / delta;
            else if (max == g)
                sector = 2 + (b - r) / delta;
            else
                sector = 4 + (r - g) / delta;
            // Red with more blue than green goes negative, e.g. (255, 0, 128) gives about -0.5,
            // moved to about 5.5.
            if (sector < 0)
                sector += 6;
            return new HSBColor(sector * 255 / 6, delta * 255 / max, max);
        }

        public System.Drawing.Color Color
        {
            get
            {
                int brightness = (int)Math.Round(B);
                if (S <= 0)
                    return System.Drawing.Color.FromArgb(brightness, brightness, brightness);

                // H % 255 folds 255 back onto red's sector 0; for H = 85 the sector is 85 * 6 /
                // 255 = 2.
                double sector = H % 255 * 6 / 255;
                int index = (int)Math.Floor(sector);
                double fraction = sector - index, saturation = S / 255;
                int p = (int)Math.Round(B * (1 - saturation));
                int q = (int)Math.Round(B * (1 - saturation * fraction));
                int t = (int)Math.Round(B * (1 - saturation * (1 - fraction)));
                // Tracing H = 85, S = 255, B = 255: index 2, fraction 0, saturation 1, so p = 0
                // and t = 0, giving (0, 255, 0) back.
                switch (index)
                {
                    case 0: return System.Drawing.Color.FromArgb(brightness, t, p);
                    case 1: return System.Drawing.Color.FromArgb(q, brightness, p);
                    case 2: return System.Drawing.Color.FromArgb(p, brightness, t);
                    case 3: return System.Drawing.Color.FromArgb(p, q, brightness);
                    case 4: return System.Drawing.Color.FromArgb(t, p, brightness);
                    default: return System.Drawing.Color.FromArgb(brightness, p, q);
                }
            }
        }
    }
}
