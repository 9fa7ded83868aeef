/*
 * Drives ScanExtendDemo's MainWindow through Sheets.Run and checks what only it does. The tests
 * cover the sensitivity and init mode it sets on start, the processed scans and barcode it keeps
 * after Ready for Scan, and switching processing on and off. They also cover the border and
 * edge-fill controls when defaults are off, and disposal of kept scans on close. Scans are fed by
 * adding a tilted sheet carrying barcode CYBER123 to the paper folder. Results are read through
 * reflection from the window's private m_images list. CyberSc.GetInitMode is read after UI
 * changes: it is 0 before Start, 1 with processing off and 2 with processing on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CyberScExtend;
using Xunit;
using static ScannerTests.Sheets;

namespace ScannerTests
{
    /// <summary>
    /// What only ScanExtendDemo's window does: processing through CyberScExtend, its settings
    /// and closing; the jobs both windows share are in WindowTests.
    /// </summary>
    public class ScanExtendDemoTests
    {
        static readonly Type Window = typeof(ScanExtendDemo.MainWindow);

        /// <summary>
        /// Counts the kept scans before adding the sheet, so the new scan is the one at index
        /// before once the count rises; it waits up to 30 seconds.
        /// </summary>
        static Bitmap NextKept(Form window, Paper paper, string name)
        {
            int before = Kept(window).Count;
            paper.Add(CyberScExtendTests.SheetOnBlack(0, "CYBER123"), name);
            Assert.True(Pump(() => Kept(window).Count > before, 30), "no scan arrived");
            return Kept(window)[before];
        }

        [Fact]
        public void StartSendsTheSensitivityAndWaitsForReadyForScan()
        {
            // Gamma and light are set to 1 before the window opens, so the values read inside show
            // what the window itself sent on start.
            Device(ConfigSettings.CV_CAL_SET_GAMMA, 1);
            Device(ConfigSettings.CV_CAL_SET_LIGHT, 1);
            Run(Window, (paper, window) =>
            {
                Assert.Equal(8, Device(ConfigSettings.CV_CAL_GET_GAMMA));
                Assert.Equal(67, Device(ConfigSettings.CV_CAL_GET_LIGHT));
                Assert.True(Find<CheckBox>(window, "ProcessImagecheckBox1").Checked);
                Assert.True(Find<CheckBox>(window, "ProcessDefaultsCheckBox").Checked);
                // With processing defaults on, the border and edge-fill controls start disabled.
                Assert.False(Find<NumericUpDown>(window, "numericUpDownHBorder").Enabled);
                Assert.False(Find<NumericUpDown>(window, "numericUpDownVBorder").Enabled);
                Assert.False(Find<CheckBox>(window, "FillEdgesCheckBox").Enabled);
                Assert.Contains("Scanner not Configured", Status(window, "Scanner not Configured"));
                // Mode 0 shows the scanner is not yet initialised before Start is clicked.
                Assert.Equal(0, CyberSc.GetInitMode());
            });
        }

        [Fact]
        [Trait("Category", "OpenCvSharp")]
        public void ReadyForScanShowsTheProcessedPageAndItsBarcode()
        {
            Run(Window, (paper, window) =>
            {
                Click(window, "StartScnBtn");
                // Start with processing on puts the scanner in mode 2.
                Assert.Equal(2, CyberSc.GetInitMode());
                var processed = NextKept(window, paper, "a.ppm");
                // Cropped from 900 x 1200 to the 760 x 1060 page.
                Assert.InRange(processed.Width, 740, 760);
                Assert.InRange(processed.Height, 1040, 1060);
                // The barcode found on the processed page is reported in the status line.
                Assert.Contains("Barcode Read: CYBER123", Status(window, "CYBER123"));
            });
        }

        [Fact]
        [Trait("Category", "OpenCvSharp")]
        public void ImageProcessingOffGivesRawScansAndOnProcessedOnesAtOnce()
        {
            Run(Window, (paper, window) =>
            {
                var processing = Find<CheckBox>(window, "ProcessImagecheckBox1");
                // Unchecking processing readies the scanner at once in mode 1, with no click, and
                // the scan then keeps its full 900 x 1200.
                processing.Checked = false;
                Assert.Equal(1, CyberSc.GetInitMode());
                var raw = NextKept(window, paper, "a.ppm");
                Assert.Equal((900, 1200), (raw.Width, raw.Height));

                processing.Checked = true;
                // Re-checking switches straight to mode 2, and the next sheet comes back cropped.
                Assert.Equal(2, CyberSc.GetInitMode());
                Assert.InRange(NextKept(window, paper, "b.ppm").Width, 740, 760);
            });
        }

        [Fact]
        [Trait("Category", "OpenCvSharp")]
        public void WithoutDefaultsTheBordersAndFillEdgesApplyFromTheNextReadyForScan()
        {
            Run(Window, (paper, window) =>
            {
                // Turning defaults off enables the border and edge-fill controls and asks for a
                // Ready Scan click.
                Find<CheckBox>(window, "ProcessDefaultsCheckBox").Checked = false;
                Assert.True(Find<NumericUpDown>(window, "numericUpDownHBorder").Enabled);
                Assert.True(Find<NumericUpDown>(window, "numericUpDownVBorder").Enabled);
                Assert.True(Find<CheckBox>(window, "FillEdgesCheckBox").Enabled);
                Assert.Contains("Click the 'Ready Scan' Button", Status(window, "Ready Scan"));

                // 20 pixels of the black background either side of the page are kept.
                Find<NumericUpDown>(window, "numericUpDownHBorder").Value = 20;
                Find<NumericUpDown>(window, "numericUpDownVBorder").Value = 20;
                // The border values are taken when Start is clicked, so they are set before the
                // click.
                Click(window, "StartScnBtn");
                var bordered = NextKept(window, paper, "a.ppm");
                // About 20 black columns each side of the 760-wide page give a width near 800, and
                // column 5 is still black.
                Assert.InRange(bordered.Width, 780, 810);
                Assert.Equal(0, bordered.GetPixel(5, bordered.Height / 2).R);

                // Edge filling also waits for the next click; after it, the black border at the
                // left and at the top reads white.
                Find<CheckBox>(window, "FillEdgesCheckBox").Checked = true;
                Click(window, "StartScnBtn");
                var filled = NextKept(window, paper, "b.ppm");
                Assert.Equal(255, filled.GetPixel(5, filled.Height / 2).R);
                Assert.Equal(255, filled.GetPixel(filled.Width / 2, 5).R);
            });
        }

        [Fact]
        public void ClosingTheWindowDisposesTheKeptScans()
        {
            Run(Window, (paper, window) =>
            {
                // Processing is off so that plain 40 x 40 pages are kept as scanned.
                Find<CheckBox>(window, "ProcessImagecheckBox1").Checked = false;
                paper.Add(Page(40, 40, g => { }), "a.ppm");
                paper.Add(Page(40, 40, g => { }), "b.ppm");
                Assert.True(Pump(() => Kept(window).Count == 2));
                var kept = Kept(window).ToArray();
                CyberSc.SPOff();
                window.Close();
                // Closing sets m_images to null, and every bitmap it held is disposed, so reading
                // its Width throws ArgumentException.
                Assert.Null(Field(window, "m_images"));
                foreach (var scan in kept)
                    Assert.Throws<ArgumentException>(() => scan.Width);
            });
        }
    }
}
