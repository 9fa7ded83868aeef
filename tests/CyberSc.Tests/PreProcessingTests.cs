/*
 * Drives CyberSc's pre-processing end to end, one option of SetImageProcessingSettings at a time.
 * Only sets every option, turning all off but the one under test. Sheets.Processed then feeds a
 * page through a scanner started with SInitWithPreProcessing and returns the bitmap and barcode
 * the processed-scan callback received. The settings live in CyberSc across calls, so every test
 * calls Only before the Processed calls that depend on them. Pages are drawn so that the option's
 * effect, or its absence, shows at a few chosen pixels or in the output size.
 */
using System.Drawing;
using System.Drawing.Imaging;
using CyberScExtend;
using Xunit;
using static ScannerTests.Sheets;

namespace ScannerTests
{
    /// <summary>
    /// Each option of SetImageProcessingSettings, seen in what PreProcessScans hands the caller.
    /// </summary>
    [Trait("Category", "OpenCvSharp")]
    public class PreProcessingTests
    {
        /// <summary>
        /// Only the named option works on the page; geometry stays as scanned.
        /// </summary>
        static void Only(bool removeWhiteSpecks = false, bool autoFillBlackEdges = false, bool autoDeSkew = false, bool autoCropScans = false,
            bool preserve1bppFormat = false, float defaultHorizMarginsPercent = 0, int? cropHorizontalBorderPixels = null, int? cropVerticalBorderPixels = null)
        {
            // Every option is passed on each call, so nothing set by an earlier test or an earlier
            // Only carries over.
            CyberSc.SetImageProcessingSettings(removeWhiteSpecks: removeWhiteSpecks, autoFillBlackEdges: autoFillBlackEdges, autoDeSkew: autoDeSkew,
                autoCropScans: autoCropScans, preserve1bppFormat: preserve1bppFormat, defaultHorizMarginsPercent: defaultHorizMarginsPercent,
                cropHorizontalBorderPixels: cropHorizontalBorderPixels, cropVerticalBorderPixels: cropVerticalBorderPixels);
        }

        [Fact]
        public void WhiteSpecksGoWithAKernelThatGrowsWithTheDpi()
        {
            // A 2 x 2 white speck at (50, 50) and a 4 x 4 one at (150, 150) sit on dark grey 60.
            var page = Page(300, 300, g =>
            {
                g.FillRectangle(Brushes.White, 50, 50, 2, 2);
                g.FillRectangle(Brushes.White, 150, 150, 4, 4);
            }, Color.FromArgb(60, 60, 60));
            Only();
            // With no option on, even the small speck survives at full white.
            var (kept, _) = Processed(page);
            Assert.Equal(255, kept.GetPixel(50, 50).R);
            Only(removeWhiteSpecks: true);
            // In the device 1 run, named at200, the 2 x 2 speck becomes background while the 4 x 4
            // one stays; in the device 3 run, named at300, the 4 x 4 speck goes too.
            var (at200, _) = Processed(page, device: 1);
            Assert.Equal(60, at200.GetPixel(50, 50).R);
            Assert.Equal(255, at200.GetPixel(151, 151).R);
            var (at300, _) = Processed(page, device: 3);
            Assert.Equal(60, at300.GetPixel(151, 151).R);
        }

        [Fact]
        public void TheMarginPercentageIsCutFromEachSide()
        {
            // A 10-column black bar sits at x = 20 to 29 on a 400-wide page.
            var page = Page(400, 300, g => g.FillRectangle(Brushes.Black, 20, 0, 10, 300));
            Only(defaultHorizMarginsPercent: 5);
            var (cut, _) = Processed(page);
            // Five percent of 400 is 20 columns off each side, leaving 360; the height is
            // untouched.
            Assert.Equal((360, 300), (cut.Width, cut.Height));
            // After the cut the bar moves to columns 0 to 9, so column 5 is black and column 12 is
            // paper.
            Assert.Equal(0, cut.GetPixel(5, 150).R);
            Assert.Equal(255, cut.GetPixel(12, 150).R);
        }

        [Fact]
        public void DeskewLevelsATiltedPage()
        {
            Only(autoDeSkew: true);
            // The tilted 900 x 1200 sheet keeps its size when only deskew is on.
            var (level, _) = Processed(CyberScExtendTests.SheetOnBlack(3));
            Assert.Equal((900, 1200), (level.Width, level.Height));
            // The bar near the head starts on the same row at both its ends (31 rows apart before).
            int Top(int x)
            {
                // Returns the first row from 100 to 199 that is dark (red below 100) in column x,
                // or -1 when none is.
                for (int y = 100; y < 200; y++)
                    if (level.GetPixel(x, y).R < 100)
                        return y;
                return -1;
            }
            // The bar's top must lie near row 150 at x = 180 and within 2 rows of that at x = 720.
            Assert.InRange(Top(180), 145, 155);
            Assert.InRange(Top(720) - Top(180), -2, 2);
        }

        [Fact]
        public void CropCutsTheDarkSurroundOrKeepsTheGivenBorder()
        {
            Only(autoCropScans: true);
            var (cropped, _) = Processed(CyberScExtendTests.SheetOnBlack(0));
            // The 760 x 1060 page less a few pixels each side, all paper at the edges.
            Assert.InRange(cropped.Width, 740, 760);
            Assert.InRange(cropped.Height, 1040, 1060);
            // Pixels 2 in from the left edge and from the top are paper, so no dark surround is
            // left.
            Assert.True(cropped.GetPixel(2, cropped.Height / 2).R > 200);
            Assert.True(cropped.GetPixel(cropped.Width / 2, 2).R > 200);

            // With a 20-pixel border each side, the 760 x 1060 page grows to about 800 x 1100.
            Only(autoCropScans: true, cropHorizontalBorderPixels: 20, cropVerticalBorderPixels: 20);
            var (bordered, _) = Processed(CyberScExtendTests.SheetOnBlack(0));
            Assert.InRange(bordered.Width, 795, 810);
            Assert.InRange(bordered.Height, 1095, 1110);
            // Column 10 lies inside the kept border, which is the black background.
            Assert.Equal(0, bordered.GetPixel(10, bordered.Height / 2).R);
        }

        [Fact]
        public void NarrowBlackEdgesBecomeThePaperColour()
        {
            // The page has a 10-column strip down the left edge, an 8-row strip across the top,
            // and a 100 x 100 square in the middle, all black.
            var page = Page(400, 500, g =>
            {
                g.FillRectangle(Brushes.Black, 0, 0, 10, 500);
                g.FillRectangle(Brushes.Black, 0, 0, 400, 8);
                g.FillRectangle(Brushes.Black, 150, 200, 100, 100);
            });
            Only();
            var (unfilled, _) = Processed(page);
            Assert.Equal(0, unfilled.GetPixel(4, 250).R);
            Only(autoFillBlackEdges: true);
            var (filled, _) = Processed(page);
            // With edge filling on, both edge strips become white paper, while the square, which
            // touches no edge, stays black.
            Assert.Equal(255, filled.GetPixel(4, 250).R);
            Assert.Equal(255, filled.GetPixel(200, 4).R);
            Assert.Equal(0, filled.GetPixel(200, 250).R);
        }

        [Fact]
        public void TheScanFormatComesBackUnless1bppIsNotPreserved()
        {
            var page = Page(200, 200, g => g.FillRectangle(Brushes.Gray, 50, 50, 100, 100));
            // The device's black-and-white setting is given 150 before any scan here.
            Device(ConfigSettings.CV_CAL_SET_BW, 150);
            Only();
            // The three colour modes give the results the test names colour, grey and
            // blackAndWhite.
            var (colour, _) = Processed(page, 96);
            Assert.Equal(PixelFormat.Format24bppRgb, colour.PixelFormat);
            var (grey, _) = Processed(page, 128);
            Assert.Equal(PixelFormat.Format8bppIndexed, grey.PixelFormat);
            // Palette entry 128 is grey 128, so the 8-bit result's indices are grey levels.
            Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), grey.Palette.Entries[128].ToArgb());
            var (blackAndWhite, _) = Processed(page, 2);
            // The third mode still arrives as 8-bit unless preserve1bppFormat is set.
            Assert.Equal(PixelFormat.Format8bppIndexed, blackAndWhite.PixelFormat);
            Only(preserve1bppFormat: true);
            var (oneBit, _) = Processed(page, 2);
            Assert.Equal(PixelFormat.Format1bppIndexed, oneBit.PixelFormat);
            // In one-bit form, the corner paper reads 255 and the middle of the grey square reads
            // 0.
            Assert.Equal(255, oneBit.GetPixel(10, 10).R);
            Assert.Equal(0, oneBit.GetPixel(100, 100).R);
        }
    }
}
