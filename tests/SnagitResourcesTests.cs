/*
 * Checks resource lookup: a culture without a satellite falls back to the neutral text, and the
 * SnagitResources manager returns the same strings as the typed Resources accessors.
 */
using System.Globalization;
using SnagitDotNetRes;
using Xunit;

namespace Tests
{
    public class SnagitResourcesTests
    {
        [Fact]
        public void TypedLookupFallsBackToNeutralTextForCultureWithoutSatellite()
        {
            Assert.Equal("Cancel", Resources.IDS_RECORDER_UI_CANCEL);
            CultureInfo previous = Resources.Culture;
            try
            {
                Resources.Culture = new CultureInfo("de-DE");
                Assert.Equal("Cancel", Resources.IDS_RECORDER_UI_CANCEL);
            }
            finally
            {
                // Culture is static, so it is restored to keep later tests on the previous
                // culture.
                Resources.Culture = previous;
            }
        }

        [Fact]
        public void LookupByNameThroughSecondManagerMatchesTypedAccessor()
        {
            Assert.Equal(Resources.IDS_VIDEO_SAVE_OVERWRITE, SnagitResources.Manager.GetString("IDS_VIDEO_SAVE_OVERWRITE"));
            Assert.Equal("14", SnagitResources.Manager.GetString("IDS_FINALIZING_MESSAGE_FONT_SIZE"));
        }
    }
}
