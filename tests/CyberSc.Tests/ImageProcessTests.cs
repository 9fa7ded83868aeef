/*
 * Checks ImageProcess's pre-processing routines directly, without the scanner. The routines
 * covered are thresholding to one bit per pixel, skew measurement, the crop rectangle and its
 * reference squares, black-edge filling, and barcode search by position on the page. Each test
 * builds its page in memory with Sheets.Page or CyberScExtendTests.SheetOnBlack and converts it to
 * an Emgu image where the routine takes one. It then asserts on the exact pixels, angles or rows
 * that come back.
 */
using System.Drawing;
using System.Drawing.Imaging;
using CyberScExtend;
using Emgu.CV;
using Emgu.CV.Structure;
using Xunit;
using static ScannerTests.Sheets;

namespace ScannerTests
{
    /// <summary>
    /// The rules inside the pre-processing steps that the pipeline rests on.
    /// </summary>
    public class ImageProcessTests
    {
        [Fact]
        public void ConvertTo1bppSetsOnlyPixelsBrighterThan128()
        {
            // Two 8-bit pixels sit either side of the cut: 128 must come out black and 129 white,
            // so a pixel turns white only when it is strictly above 128.
            var grey = new Bitmap(2, 1, PixelFormat.Format8bppIndexed);
            var bits = grey.LockBits(new Rectangle(0, 0, 2, 1), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            System.Runtime.InteropServices.Marshal.Copy(new byte[] { 128, 129 }, 0, bits.Scan0, 2);
            grey.UnlockBits(bits);
            var fromGrey = ImageProcess.ConvertTo1bpp(grey);
            Assert.Equal(PixelFormat.Format1bppIndexed, fromGrey.PixelFormat);
            Assert.Equal(new[] { 0, 255 }, new int[] { fromGrey.GetPixel(0, 0).R, fromGrey.GetPixel(1, 0).R });

            // Colour is the plain mean of the channels: (0 + 129 + 255) / 3 = 128 stays black.
            var colour = Page(2, 1, g => { });
            // Pixel 0 averages to exactly 128 and stays black, while pixel 1 is still the page's
            // white and comes out 255.
            colour.SetPixel(0, 0, Color.FromArgb(0, 129, 255));
            var fromColour = ImageProcess.ConvertTo1bpp(colour);
            Assert.Equal(new[] { 0, 255 }, new int[] { fromColour.GetPixel(0, 0).R, fromColour.GetPixel(1, 0).R });

            // A bitmap that is already one bit per pixel comes back as the same instance, not a
            // new bitmap.
            Assert.Same(fromGrey, ImageProcess.ConvertTo1bpp(fromGrey));
        }

        [Fact]
        [Trait("Category", "OpenCvSharp")]
        public void GetSkewAngleFlipsTheImageSignAndFindsNothingOnABlankPage()
        {
            // A sheet drawn at +3 degrees measures near -3 and one at -3 measures near +3, each
            // within half a degree; a page with nothing on it gives exactly 0.
            Assert.InRange(ImageProcess.GetSkewAngle(CyberScExtendTests.SheetOnBlack(3).ToImage<Bgr, byte>()), -3.5, -2.5);
            Assert.InRange(ImageProcess.GetSkewAngle(CyberScExtendTests.SheetOnBlack(-3).ToImage<Bgr, byte>()), 2.5, 3.5);
            Assert.Equal(0, ImageProcess.GetSkewAngle(Page(400, 400, g => { }).ToImage<Bgr, byte>()));
        }

        [Fact]
        [Trait("Category", "OpenCvSharp")]
        public void CropBordersScaleWithDpiAndGrowToThreeAlignedReferenceSquares()
        {
            // Draws count 12-pixel black squares on rows 20 to 31, at x = 100, 300 and 500 in
            // turn.
            Bitmap PageWithSquares(int count) => Page(600, 800, g =>
            {
                for (int i = 0; i < count; i++)
                    g.FillRectangle(Brushes.Black, 100 + 200 * i, 20, 12, 12);
            });

            // A border of -60 pulls the top in by 60 rows at 200 DPI and by 90 at 300 DPI.
            var (plain, _) = ImageProcess.GetSimpleCropSizeAfterDeskew(PageWithSquares(0).ToImage<Bgr, byte>(), 200, verticalBorderBase: -60);
            // At 200 DPI the border is used as given, so the top moves down 60 rows; at 300 DPI it
            // is scaled by 300 / 200, giving 90.
            Assert.Equal(60, plain.Y);
            var (at300, _) = ImageProcess.GetSimpleCropSizeAfterDeskew(PageWithSquares(0).ToImage<Bgr, byte>(), 300, verticalBorderBase: -60);
            Assert.Equal(90, at300.Y);

            // Two squares are not enough; three aligned ones pull the top up to their centres.
            var (two, twoPoints) = ImageProcess.GetSimpleCropSizeAfterDeskew(PageWithSquares(2).ToImage<Bgr, byte>(), 200, verticalBorderBase: -60);
            // Both squares are found and returned, yet the crop top stays at the border's 60.
            Assert.Equal(2, twoPoints.Count);
            Assert.Equal(60, two.Y);
            var (three, threePoints) = ImageProcess.GetSimpleCropSizeAfterDeskew(PageWithSquares(3).ToImage<Bgr, byte>(), 200, verticalBorderBase: -60);
            Assert.Equal(3, threePoints.Count);
            // The squares cover rows 20 to 31, so a top pulled to their centres lands near row 26.
            Assert.InRange(three.Y, 24, 28);
        }

        [Fact]
        [Trait("Category", "OpenCvSharp")]
        public void OnlyNarrowBlackEdgesAreFilledWithThePaperColour()
        {
            var paper = Color.FromArgb(235, 230, 225);
            var image = Page(400, 400, g =>
            {
                g.FillRectangle(Brushes.Black, 0, 0, 30, 400);
                g.FillRectangle(Brushes.Black, 0, 0, 400, 10);
            }, paper).ToImage<Bgr, byte>();
            // Black strips cover the top 10 rows and the left 30 columns of a 400 x 400 page.
            ImageProcess.ReplaceBlackEdges_BorderFillStrip(image, 200, 50);
            // The top strip is within 5% of the width; the left one, 7.5% of the height, is not.
            var top = image[5, 200];
            // Emgu's indexer takes the row first, and its colour is in blue, green, red order, so
            // this is the paper colour at row 5.
            Assert.Equal((225.0, 230.0, 235.0), (top.Blue, top.Green, top.Red));
            // Row 200, column 20 is inside the left strip, which keeps its black.
            Assert.Equal(0, image[200, 20].Red);
        }

        [Fact]
        [Trait("Category", "OpenCvSharp")]
        public void SearchForBarcodeReadsTheFootTheHeadAndATurnedPageOnly()
        {
            // SearchForBarcode takes the image by ref, so each call gets its own converted copy of
            // the page.
            string Search(Bitmap page)
            {
                var image = page.ToImage<Bgr, byte>();
                return ImageProcess.SearchForBarcode(ref image);
            }

            // On an 800-row page, a barcode drawn at row 705 sits in the foot and one at row 5
            // sits in the head.
            Assert.Equal("FOOT", Search(Page(600, 800, g => g.DrawImage(Barcode("FOOT"), 100, 705))));
            Assert.Equal("HEAD", Search(Page(600, 800, g => g.DrawImage(Barcode("HEAD"), 100, 5))));
            // The 300 x 50 barcode is rotated 90 degrees about (55, 250), so it runs down the left
            // edge over columns 5 to 55 and rows 250 to 550.
            Assert.Equal("TURNED", Search(Page(600, 800, g =>
            {
                g.TranslateTransform(55, 250);
                g.RotateTransform(90);
                g.DrawImage(Barcode("TURNED", 300, 50), 0, 0);
            })));
            // A barcode across the middle rows 360 to 440 is not read, and the result is the empty
            // string.
            Assert.Equal("", Search(Page(600, 800, g => g.DrawImage(Barcode("MIDDLE"), 100, 360))));
        }
    }
}
