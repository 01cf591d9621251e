/*
 * Checks that the Fusion and Sweep MaxLayers wrappers pass each kind of MAXScript call through to
 * the host and return its answer, and that the Sweep and Fusion resource classes serve their
 * strings, bitmaps and icons. MaxscriptSDK.Scripts records every script sent, so a test reads its
 * last entry right after a call to see exactly what that call passed on. The image tests rely on
 * UseDarkIcons being static and on each resource property handing back the same cached Bitmap, so
 * a pixel painted once is seen through later reads.
 */
using System;
using System.Drawing;
using System.Linq;
using ManagedServices;
using Xunit;
using FusionMax = Prinotix.Fusion.MaxLayers;
using SweepMax = Prinotix.Sweep.MaxLayers;

namespace Prinotix.Tests
{
    public class HostLayerTests
    {
        /// <summary>
        /// Only the most recent entry is read, so it must be checked straight after the call it
        /// belongs to, before another script is sent.
        /// </summary>
        static string LastScript => MaxscriptSDK.Scripts.Last();

        [Fact]
        public void FusionWrapperSendsEachKindToTheHostAndReturnsItsAnswer()
        {
            // A command returns nothing, so only the recorded text can be checked.
            FusionMax.Maxscript.ExecuteMaxscriptCommand("resetMaxFile #noPrompt");
            Assert.Equal("resetMaxFile #noPrompt", LastScript);
            // The expected answers (0, empty string, false) are what the host returns in this run,
            // not values worked out from the query text.
            Assert.Equal(0f, FusionMax.Maxscript.ExecuteFloatMaxscriptQuery("units.SystemScale"));
            Assert.Equal("units.SystemScale", LastScript);
            Assert.Equal(string.Empty, FusionMax.Maxscript.ExecuteStringMaxscriptQuery("maxFileName"));
            Assert.Equal(0, FusionMax.Maxscript.ExecuteIntMaxscriptQuery("selection.count"));
            Assert.False(FusionMax.Maxscript.ExecuteBooleanMaxscriptQuery("isSceneRedrawDisabled()"));
            Assert.Equal("isSceneRedrawDisabled()", LastScript);
            // The host answers -2 for the viewport under the cursor here.
            Assert.Equal(-2, FusionMax.Utilities.GetCursorOverViewport());
        }

        [Fact]
        public void SweepWrapperSendsEachKindToTheHostAndReturnsItsAnswer()
        {
            SweepMax.Maxscript.ExecuteMaxscriptCommand("print 1");
            Assert.Equal("print 1", LastScript);
            // The query "1.5" is not evaluated locally: the result is the host's answer, 0, not
            // 1.5.
            Assert.Equal(0f, SweepMax.Maxscript.ExecuteFloatMaxscriptQuery("1.5"));
            Assert.Equal(string.Empty, SweepMax.Maxscript.ExecuteStringMaxscriptQuery("units.formatValue 1"));
            Assert.Equal("units.formatValue 1", LastScript);
            Assert.Equal(0, SweepMax.Maxscript.ExecuteIntMaxscriptQuery("2"));
            Assert.False(SweepMax.Maxscript.ExecuteBooleanMaxscriptQuery("true"));
            Assert.Equal(-2, SweepMax.Utilities.GetCursorOverViewport());
        }
    }

    public class ResourceTests
    {
        [Fact]
        public void EachResourceClassReturnsItsImagesIconsAndStrings()
        {
            Assert.Equal("Get new profiles", Prinotix.Fusion.Localization.Properties.Resources.Fusion_Get_New_Profiles);
            Assert.Equal("Error", Prinotix.Sweep.Localization.Properties.Resources.SweepProfile_Error);
            Assert.IsType<Bitmap>(Prinotix.Sweep.Resources.Properties.Resources.arrow_right);
            Assert.IsType<Icon>(Prinotix.Sweep.Resources.Properties.Resources.logo_20x20_white);
            Assert.IsType<Bitmap>(Prinotix.Fusion.Resources.Properties.Resources._31_xxx_checkbox);
            Assert.IsType<Icon>(Prinotix.Fusion.Resources.Properties.Resources.logo_24x24_blue);
        }

        // The placeholder art is transparent, so an opaque pixel is painted in to see the inversion.
        static Color Pixel(Bitmap bitmap) => bitmap.GetPixel(0, 0);
        /// <summary>
        /// Returns the same instance it was given, so later reads through the resource property
        /// show the painted pixel only if that property returns a cached bitmap.
        /// </summary>
        static Bitmap Painted(Bitmap bitmap) { bitmap.SetPixel(0, 0, Color.FromArgb(255, 10, 20, 30)); return bitmap; }

        [Fact]
        public void SweepImagesServeTheCurrentDpiSetAndInvertForDarkIconsExceptExemptOnes()
        {
            // Resetting first makes the captured pixels the light-icon ones.
            Prinotix.Sweep.Resources.Images.UseDarkIcons = false; // every MetroForm turns it on
            var checkMark = Painted(Prinotix.Sweep.Resources.Properties.Resources.check_mark);
            var highlight = Painted(Prinotix.Sweep.Resources.Properties.Resources.check_mark_hightlight);
            Assert.NotNull(Prinotix.Sweep.Resources.Properties.Resources.checkbox);
            Color markBefore = Pixel(checkMark), highlightBefore = Pixel(highlight);
            // Turning the flag on inverts the cached bitmaps in place, which is why the same
            // checkMark object is read again below.
            Prinotix.Sweep.Resources.Images.UseDarkIcons = true;
            try
            {
                // The painted red 10 becomes 255 - 10 = 245.
                Assert.Equal(255 - markBefore.R, Pixel(checkMark).R);
                // The highlight bitmap is exempt and keeps its painted colour.
                Assert.Equal(highlightBefore, Pixel(highlight));
            }
            finally
            {
                Prinotix.Sweep.Resources.Images.UseDarkIcons = false;
            }
            // Turning the flag off inverts back, so 245 returns to 10.
            Assert.Equal(markBefore, Pixel(checkMark));
            // Reloaded after Dispose while dark icons are on, the icons come back inverted.
            Prinotix.Sweep.Resources.Images.UseDarkIcons = true;
            try
            {
                // Dispose drops the cached images, so the next reads load them again while the
                // flag is on.
                Prinotix.Sweep.Resources.Images.Dispose();
                // The reloaded check_mark and _31_x_check_mark are expected to differ at pixel
                // (0,0).
                Assert.NotEqual(Pixel(Prinotix.Sweep.Resources.Properties.Resources._31_x_check_mark), Pixel(Prinotix.Sweep.Resources.Properties.Resources.check_mark));
            }
            finally
            {
                Prinotix.Sweep.Resources.Images.UseDarkIcons = false;
            }
        }

        [Fact]
        public void FusionImagesServeTheCurrentDpiSetAndInvertForDarkIconsExceptExemptOnes()
        {
            Prinotix.Fusion.Resources.Images.UseDarkIcons = false;
            var checkbox = Painted(Prinotix.Fusion.Resources.Properties.Resources.checkbox);
            var highlight = Painted(Prinotix.Fusion.Resources.Properties.Resources.check_mark_hightlight);
            Assert.NotNull(Prinotix.Fusion.Resources.Properties.Resources.check_mark);
            Color before = Pixel(checkbox), highlightBefore = Pixel(highlight);
            Prinotix.Fusion.Resources.Images.UseDarkIcons = true;
            try
            {
                // Green is checked here: 20 becomes 255 - 20 = 235.
                Assert.Equal(255 - before.G, Pixel(checkbox).G);
                Assert.Equal(highlightBefore, Pixel(highlight));
            }
            finally
            {
                Prinotix.Fusion.Resources.Images.UseDarkIcons = false;
            }
        }
    }
}
