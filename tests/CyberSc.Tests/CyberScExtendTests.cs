/*
 * Tests CyberSc as a caller drives it: each test hands it delegates, sets the device through
 * Device or SCalibrate, adds drawn pages to a Paper and waits, with a ManualResetEventSlim or
 * Pump, for the callbacks before checking what they received. The tests cover raw and preprocessed
 * init and how the two modes exclude each other, DPI lookup, native strings, CyberImg to Bitmap
 * conversion, rejecting a page, part scans, power off and how long delegates stay alive. Counters
 * and queues filled by callbacks are read only after such a wait, and delegates handed to CyberSc
 * are kept reachable with GC.KeepAlive until past the Paper block.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using CyberScExtend;
using Xunit;
using static ScannerTests.Sheets;

namespace ScannerTests
{
    /// <summary>
    /// CyberSc as a caller uses it, the scanner stand-in scanning pages drawn here.
    /// </summary>
    public class CyberScExtendTests
    {
        /// <summary>
        /// Trait value for the tests that run the OpenCvSharp image processing, so a test run can
        /// select or leave them out by category.
        /// </summary>
        const string OpenCv = "OpenCvSharp";

        /// <summary>
        /// Error callback for tests that don't check errors; because it is held in a static field,
        /// it stays reachable for as long as CyberSc may call it.
        /// </summary>
        static readonly CyberSc.ErrorReportCallback NoErrors = (code, text) => { };

        /// <summary>
        /// A 760 x 1060 white page on a black scanner background, turned clockwise by tilt degrees,
        /// with a bar near its head and, when given, a barcode near its foot.
        /// </summary>
        internal static Bitmap SheetOnBlack(float tilt, string barcode = null)
        {
            return Page(900, 1200, g =>
            {
                // Drawing about the canvas centre (450, 600) makes tilt turn the page about that
                // point; at tilt 0 the page covers x 70 to 830 and y 70 to 1130, leaving 70 black
                // pixels on every side.
                g.TranslateTransform(450, 600);
                g.RotateTransform(tilt);
                g.FillRectangle(Brushes.White, -380, -530, 760, 1060);
                // At tilt 0 the bar covers x 150 to 750 and y 150 to 162, 80 pixels in from the
                // page's head and from each side.
                g.FillRectangle(Brushes.Black, -300, -450, 600, 12);
                if (barcode != null)
                    g.DrawImage(Barcode(barcode), -200, 400);
            }, Color.Black);
        }

        [Fact]
        public void SInitHandsRawScansToTheCallerUnchanged()
        {
            var page = new Bitmap(8, 4, PixelFormat.Format24bppRgb);
            // Every pixel gets its own colour (red 30x, green 60y, blue 7 + x + y), so a swapped
            // channel, row or column fails the comparison below.
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 8; x++)
                    page.SetPixel(x, y, Color.FromArgb(30 * x, 60 * y, 7 + x + y));
            byte[] raw = null;
            var header = new CyberImg();
            var done = new ManualResetEventSlim();
            CyberSc.ScanDataCallback scanned = (ref CyberImg data) =>
            {
                header = data;
                // wWidBy is read as bytes per row, so this copies every row of the scan, including
                // any padding.
                raw = new byte[data.wWidBy * data.wHei];
                Marshal.Copy(data.pIm, raw, 0, raw.Length);
                done.Set();
            };
            using (var paper = new Paper())
            {
                // SInit answers non-zero on success, and GetInitMode then reports 1, the raw mode.
                Assert.NotEqual(0, CyberSc.SInit(scanned, NoErrors));
                Assert.Equal(1, CyberSc.GetInitMode());
                Device(ConfigSettings.CV_CAL_SET_RESO, 96);
                Device(ConfigSettings.CV_CAL_STARTSCAN);
                paper.Add(page, "raw.ppm");
                // The callback can arrive after paper.Add returns, so the test waits up to 10
                // seconds for it rather than reading raw at once.
                Assert.True(done.Wait(10000));
            }
            // Keeps the delegate reachable past the using block, so the garbage collector cannot
            // reclaim it while the scan may still call it.
            GC.KeepAlive(scanned);
            // 24 bytes per row is 8 pixels of 3 bytes, already a multiple of 4, so the rows carry
            // no padding and the index y * 24 + 3 * x below is exact.
            Assert.Equal((8, 4, 3, 24), (header.wWid, header.wHei, header.wNoClr, header.wWidBy));
            // Rows come bottom-up, pixels as B, G, R.
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 8; x++)
                {
                    Color c = page.GetPixel(x, 3 - y);
                    // For example, raw row 0 is page row 3; its pixel at x = 2 is red 60, green
                    // 180, blue 12, found at raw bytes 6, 7 and 8 as 12, 180, 60.
                    Assert.Equal(new[] { c.B, c.G, c.R }, new[] { raw[y * 24 + 3 * x], raw[y * 24 + 3 * x + 1], raw[y * 24 + 3 * x + 2] });
                }
        }

        [Fact]
        [Trait("Category", OpenCv)]
        public void SInitWithPreProcessingHandsOnTheProcessedPageAndItsBarcode()
        {
            CyberSc.SetImageProcessingSettings(searchForBarcodes: true);
            var (processed, barcode) = Processed(SheetOnBlack(0, "CYBER123"));
            Assert.Equal("CYBER123", barcode);
            // Cropped to the page: no black surround left at the edges.
            Assert.InRange(processed.Width, 700, 800);
            Assert.InRange(processed.Height, 1000, 1100);
            Assert.Equal(PixelFormat.Format24bppRgb, processed.PixelFormat);
            // Points 5 pixels in from each corner must be light (red above 200); any black
            // surround left after cropping would show there first.
            foreach (var p in new[] { new Point(5, 5), new Point(processed.Width - 5, 5), new Point(5, processed.Height - 5), new Point(processed.Width - 5, processed.Height - 5) })
                Assert.True(processed.GetPixel(p.X, p.Y).R > 200, $"dark at {p}");
        }

        [Fact]
        public void AnInitInTheOtherModeIsRefusedUntilTheCallbacksAreReset()
        {
            int raw = 0, processed = 0;
            CyberSc.ScanDataCallback scanned = (ref CyberImg data) => raw++;
            CyberSc.ProcessedScanCallback processedScan = (Bitmap b, ref CyberImg data, string text) => processed++;
            using (var paper = new Paper())
            {
                Assert.NotEqual(0, CyberSc.SInit(scanned, NoErrors));
                // While raw mode is active, the preprocessed init answers 0 and leaves the mode at
                // 1.
                Assert.Equal(0, CyberSc.SInitWithPreProcessing(processedScan, NoErrors));
                Assert.Equal(1, CyberSc.GetInitMode());
                // The driver still holds the raw callback.
                Device(ConfigSettings.CV_CAL_STARTSCAN);
                paper.Add(Page(20, 20, g => { }), "a.ppm");
                // Pump waits up to 10 seconds for the raw callback; processed is checked
                // afterwards to show that the page reached the raw callback only.
                Assert.True(Pump(() => raw == 1, 10));
                Assert.Equal(0, processed);

                // After the reset the mode is 0, so either init can succeed again; here the
                // preprocessed one takes mode 2 and then refuses SInit in turn.
                CyberSc.SResetCallbacks();
                Assert.Equal(0, CyberSc.GetInitMode());
                Assert.NotEqual(0, CyberSc.SInitWithPreProcessing(processedScan, NoErrors));
                Assert.Equal(2, CyberSc.GetInitMode());
                Assert.Equal(0, CyberSc.SInit(scanned, NoErrors));
                Assert.Equal(2, CyberSc.GetInitMode());
            }
            GC.KeepAlive(scanned);
            GC.KeepAlive(processedScan);
        }

        [Fact]
        public void GetCurrentDpiFollowsTheDeviceCode()
        {
            // Device code 3 gives 300 DPI and code 1 gives 200; the part-scan test below sets code
            // 1 for its strip heights.
            Device(ConfigSettings.CV_CAL_SET_DEV, 3);
            Assert.Equal(300, CyberSc.GetCurrentDPI());
            Device(ConfigSettings.CV_CAL_SET_DEV, 1);
            Assert.Equal(200, CyberSc.GetCurrentDPI());
        }

        [Fact]
        public void GetCallbackStringReadsTheTextBehindThePointer()
        {
            IntPtr text = Marshal.StringToHGlobalAnsi("4006381333931");
            try
            {
                // The pointer is passed as a UIntPtr, built through ulong from the IntPtr's
                // address.
                Assert.Equal("4006381333931", CyberSc.GetCallbackString((UIntPtr)(ulong)text.ToInt64()));
            }
            finally
            {
                Marshal.FreeHGlobal(text);
            }
            // A zero pointer gives null rather than an empty string.
            Assert.Null(CyberSc.GetCallbackString(UIntPtr.Zero));
        }

        [Fact]
        public void CyberImgToBitmapKeepsTheScanFormatAndPixels()
        {
            // Two rows of 10 pixels; rows padded to 4 bytes.
            var cases = new[]
            {
                (planes: (byte)1, colours: (short)1, stride: (short)4, row0: new byte[] { 0xA0, 0x40 }, format: PixelFormat.Format1bppIndexed, pixel0: Color.White, pixel1: Color.Black),
                (planes: (byte)8, colours: (short)1, stride: (short)12, row0: new byte[] { 200, 30 }, format: PixelFormat.Format8bppIndexed, pixel0: Color.FromArgb(200, 200, 200), pixel1: Color.FromArgb(30, 30, 30)),
                (planes: (byte)24, colours: (short)3, stride: (short)32, row0: new byte[] { 1, 2, 3, 4, 5, 6 }, format: PixelFormat.Format24bppRgb, pixel0: Color.FromArgb(3, 2, 1), pixel1: Color.FromArgb(6, 5, 4)),
            };
            // Each stride is the row size rounded up to 4 bytes: 10 bits need 2 bytes and become
            // 4, 10 grey bytes become 12, and 30 colour bytes become 32. In the 1 bpp row, 0xA0
            // begins with bit 1 then bit 0, so a set bit reads as white and a clear one as black.
            // The 24 bpp row holds B, G, R, so bytes 1, 2, 3 become red 3, green 2, blue 1.
            foreach (var c in cases)
            {
                IntPtr pixels = Marshal.AllocHGlobal(c.stride * 2);
                try
                {
                    // The whole buffer is zeroed first, so row 1 and the padding bytes have known
                    // values; only row 0 is filled after that.
                    Marshal.Copy(new byte[c.stride * 2], 0, pixels, c.stride * 2);
                    Marshal.Copy(c.row0, 0, pixels, c.row0.Length);
                    var img = new CyberImg { pIm = pixels, wWid = 10, wHei = 2, wWidBy = c.stride, wNoClr = c.colours, bPlanes = c.planes };
                    var bitmap = CyberSc.CyberImgToBitmap(ref img);
                    Assert.Equal((c.format, 10, 2), (bitmap.PixelFormat, bitmap.Width, bitmap.Height));
                    Assert.Equal(c.pixel0.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
                    Assert.Equal(c.pixel1.ToArgb(), bitmap.GetPixel(1, 0).ToArgb());

                    // A null pixel pointer, a zero width or a zero height each give a null Bitmap.
                    foreach (var empty in new[] { new CyberImg { pIm = IntPtr.Zero, wWid = 10, wHei = 2 }, new CyberImg { pIm = pixels, wWid = 0, wHei = 2 }, new CyberImg { pIm = pixels, wWid = 10, wHei = 0 } })
                    {
                        var e = empty;
                        Assert.Null(CyberSc.CyberImgToBitmap(ref e));
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pixels);
                }
            }
        }

        [Fact]
        public void PassThroughCallsReachTheDriver()
        {
            var errors = new System.Collections.Concurrent.ConcurrentQueue<uint>();
            int parts = 0, whole = 0;
            var heights = new System.Collections.Concurrent.ConcurrentQueue<int>();
            CyberSc.ErrorReportCallback error = (code, text) => errors.Enqueue(code);
            CyberSc.ScanDataCallback scanned = (ref CyberImg data) => whole++;
            // The first call makes parts 1 and answers true; the second makes it 2 and answers
            // false, so only two strips arrive although three were set up.
            CyberSc.ScanPartDataCallback part = (ref CyberImg data) => { heights.Enqueue(data.wHei); return ++parts < 2; };
            using (var paper = new Paper())
            {
                Assert.NotEqual(0, CyberSc.SInit(scanned, error));
                // A value set through SCalibrate must read back through Device; here that is the
                // light setting 5.
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_SET_LIGHT, (UIntPtr)5);
                Assert.Equal(5, Device(ConfigSettings.CV_CAL_GET_LIGHT));

                paper.Add(Page(20, 20, g => { }), "reject.ppm");
                CyberSc.SRejectPaper();
                // Rejecting moves the waiting page to the rejected list and reports
                // CV_SCAN_ABORTED through the error callback.
                Assert.Equal(new[] { "reject.ppm" }, paper.In("rejected"));
                Assert.Equal(new[] { (uint)cvErrors.CV_SCAN_ABORTED }, errors.ToArray());

                // 10 mm strips at 200 DPI are 79 rows; a callback answering false ends the sheet.
                Device(ConfigSettings.CV_CAL_SET_DEV, 1);
                CyberSc.SSetupPartScan(new[] { 10, 10, 10 }, 3, part);
                CyberSc.SCalibrate((int)ConfigSettings.CV_CAL_STARTSCAN, UIntPtr.Zero);
                paper.Add(Page(20, 400, g => { }), "parts.ppm");
                Assert.True(Pump(() => parts == 2, 10));
                // 10 mm at 200 DPI is 10 / 25.4 × 200 ≈ 78.7 rows, which arrives as 79.
                Assert.Equal(new[] { 79, 79 }, heights.ToArray());
                // No whole-page callback fires while a part scan is set up.
                Assert.Equal(0, whole);

                CyberSc.SPOff();
                paper.Add(Page(20, 20, g => { }), "off.ppm");
                // A condition that is never true makes Pump wait the full half second, giving the
                // driver time to take off.ppm if it were still on; only parts.ppm may be listed as
                // scanned.
                Pump(() => false, 0.5);
                Assert.Equal(new[] { "parts.ppm" }, paper.In("scanned"));
            }
            GC.KeepAlive(error);
            GC.KeepAlive(scanned);
            GC.KeepAlive(part);
        }

        /// <summary>
        /// Hands the driver new callbacks that nothing but CyberSc keeps: each lambda captures calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void InitWithTemporaryCallbacks(System.Collections.Concurrent.ConcurrentQueue<string> calls)
        {
            // NoInlining keeps these lambdas in this method's own frame, so once it returns no
            // local of the test refers to them and only CyberSc can keep them alive.
            Assert.NotEqual(0, CyberSc.SInit((ref CyberImg data) => calls.Enqueue("scan"), (code, text) => calls.Enqueue("error " + code)));
            // One 10 mm strip is set up, with a callback that always answers true.
            CyberSc.SSetupPartScan(new[] { 10 }, 1, (ref CyberImg data) => { calls.Enqueue("part"); return true; });
        }

        [Fact]
        public void CallbacksHandedToTheDriverOutliveTheCallerAndAReset()
        {
            var calls = new System.Collections.Concurrent.ConcurrentQueue<string>();
            using (var paper = new Paper())
            {
                InitWithTemporaryCallbacks(calls);
                // The reset must not release the delegates the driver still holds; the calls
                // expected below show that the driver keeps using them.
                CyberSc.SResetCallbacks();
                for (int i = 0; i < 3; i++)
                {
                    // Repeated collections, with finalizers run in between, give any delegate that
                    // nothing roots the chance to be reclaimed before the driver calls it.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                paper.Add(Page(20, 20, g => { }), "reject.ppm");
                // Rejecting gives the first entry, the error callback with code 13.
                CyberSc.SRejectPaper();
                // This page goes through the part callback set up in InitWithTemporaryCallbacks.
                Device(ConfigSettings.CV_CAL_STARTSCAN);
                paper.Add(Page(20, 20, g => { }), "part.ppm");
                Assert.True(Pump(() => calls.Count == 2, 10));
                // Clearing the part-scan setup with no strips and a null callback sends the next
                // page to the whole-scan callback instead.
                CyberSc.SSetupPartScan(new int[0], 0, null);
                paper.Add(Page(20, 20, g => { }), "whole.ppm");
                Assert.True(Pump(() => calls.Count == 3, 10));
                // The order shows each callback fired once: for the reject, then the part scan,
                // then the whole scan.
                Assert.Equal(new[] { "error 13", "part", "scan" }, calls.ToArray());
            }
        }
    }
}
