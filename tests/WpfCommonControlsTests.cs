/*
 * Checks two pure helpers without WPF: HSBColor's conversions between hue/saturation/brightness
 * and RGB, and the NumberOfDecimalPlaces extension on double. The colour test pins known
 * conversions, then checks a full round trip through rounded components twice.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using WPFCommonControls;
using Xunit;

namespace Tests
{
    // Only rules that touch no WPF type: WPF does not run under Mono.
    public class WpfCommonControlsTests
    {
        /// <summary>
        /// Convert.ToInt16 rounds to the nearest integer, and halves go to the even neighbour.
        /// </summary>
        private static int Round(double value) => Convert.ToInt16(value);

        [Fact]
        public void HsbAndRgbConvertAndSettleAfterOneRound()
        {
            // H, S and B take a 0–255 scale: hue 255 comes back to red, and hue 170 (240 degrees)
            // is blue.
            Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0).ToArgb(), new HSBColor(255, 255, 255).Color.ToArgb());
            Assert.Equal(System.Drawing.Color.FromArgb(0, 0, 255).ToArgb(), new HSBColor(170, 255, 255).Color.ToArgb());
            // Zero saturation gives grey, with brightness 100 on all three channels.
            Assert.Equal(System.Drawing.Color.FromArgb(100, 100, 100).ToArgb(), new HSBColor(40, 0, 100).Color.ToArgb());
            HSBColor orange = HSBColor.FromRgb(255, 128, 0);
            // Orange's hue is about 30 degrees, which is about 21 on the 0–255 scale.
            Assert.Equal((21, 255, 255), (Round(orange.H), Round(orange.S), Round(orange.B)));

            // The picker rebuilds its colour from the rounded H, S and B; a second round must change nothing.
            for (int r = 0; r < 256; r += 15)
                for (int g = 0; g < 256; g += 15)
                    for (int b = 0; b < 256; b += 15)
                    {
                        HSBColor first = HSBColor.FromRgb(r, g, b);
                        var once = new HSBColor(Round(first.H), Round(first.S), Round(first.B)).Color;
                        HSBColor second = HSBColor.FromRgb(once.R, once.G, once.B);
                        var twice = new HSBColor(Round(second.H), Round(second.S), Round(second.B)).Color;
                        Assert.Equal(once.ToArgb(), twice.ToArgb());
                    }
        }

        [Fact]
        public void DecimalPlacesThatScaleVariationChancesIgnoreCulture()
        {
            CultureInfo previous = Thread.CurrentThread.CurrentCulture;
            // German culture writes a comma as the decimal separator, so a count that depended on
            // formatting would go wrong here.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(new[] { 2, 1, 0, 1, 0 }, new[] { 0.25, 0.5, 1.0, 0.1, 10.0 }.Select(x => x.NumberOfDecimalPlaces()));
            }
            finally
            {
                // Restored in finally so later tests on this thread keep the original culture.
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }
    }
}
