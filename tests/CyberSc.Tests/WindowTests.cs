/*
 * Runs every job shared by both demo windows as an xUnit theory, once per window type listed by
 * Windows. Each test opens the window with Sheets.Run, readies it for raw scans with ReadyRaw
 * where needed, and puts sheets in the paper folder. It then reads back what the window shows or
 * holds: the picture box, the kept list m_images, the status label, device settings through
 * Device, and private fields read or written by reflection. ReadyRaw is the only place that
 * branches on the window type. Waits go through Pump with time limits, so a missing result fails
 * an assertion instead of hanging.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CyberScExtend;
using Xunit;
using static ScannerTests.Sheets;

namespace ScannerTests
{
    /// <summary>
    /// The jobs that ScanDemo's and ScanExtendDemo's windows both offer, each run on both,
    /// as a user drives them, the scanner stand-in feeding them sheets.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// Each array is the single argument of one theory case.
        /// </summary>
        public static IEnumerable<object[]> Windows => new[]
        {
            new object[] { typeof(ScanDemo.MainWindow) },
            new object[] { typeof(ScanExtendDemo.MainWindow) },
        };

        /// <summary>
        /// Readies the scanner for raw scans: "Ready for Scan" in 002; in 003, Image Processing
        /// off, which readies it at once.
        /// </summary>
        static void ReadyRaw(Form window)
        {
            // In ScanExtendDemo, Start readies the scanner with processing on (mode 2), so
            // unchecking processing is used here to get raw scans (mode 1).
            if (window is ScanExtendDemo.MainWindow)
                Find<CheckBox>(window, "ProcessImagecheckBox1").Checked = false;
            else
                Click(window, "StartScnBtn");
        }

        /// <summary>
        /// Takes a pixel at fractions of the width and height, truncated; for example, 0.25 of a
        /// 200-wide image is column 50.
        /// </summary>
        static Color Centre(Image image, float x, float y)
        {
            return ((Bitmap)image).GetPixel((int)(image.Width * x), (int)(image.Height * y));
        }

        [Theory]
        [MemberData(nameof(Windows))]
        public void ReadyForScanShowsTheSheetUprightAtTheBoxHeight(Type windowType)
        {
            Run(windowType, (paper, window) =>
            {
                // The 400 x 560 sheet has a black bar over rows 40 to 79 near its top.
                paper.Add(Page(400, 560, g => g.FillRectangle(Brushes.Black, 40, 40, 320, 40)), "a.ppm");
                ReadyRaw(window);
                var shown = NextImage(window);
                Assert.Equal(Find<PictureBox>(window, "scannedImageBox").Height, shown.Height);
                // The shown image is scaled to the box height with the sheet's proportions; for
                // example, a 420-row box gives 420 * 400 / 560 = 300 columns.
                Assert.Equal((int)(shown.Height * 400 / 560f), shown.Width);
                // Row 60 of 560 falls inside the bar and row 500 on paper, which shows the sheet
                // is not upside down.
                Assert.True(Centre(shown, 0.5f, 60 / 560f).R < 50, "the bar is not at the top");
                Assert.True(Centre(shown, 0.5f, 500 / 560f).R > 200);
                Assert.Contains("Scanner Ready", Status(window, "Scanner Ready"));
                Assert.True(Find<Button>(window, "partScanBtn").Enabled);
                // The scanner moves the finished sheet into the scanned subfolder.
                Assert.Equal(new[] { "a.ppm" }, paper.In("scanned"));
            });
        }

        [Theory]
        [MemberData(nameof(Windows))]
        public void ColourDepthSetsTheFormatOfTheNextScan(Type windowType)
        {
            Run(windowType, (paper, window) =>
            {
                // Red (grey 76) on the left, light grey 200 on the right.
                var page = Page(200, 200, g =>
                {
                    g.FillRectangle(Brushes.Red, 0, 0, 100, 200);
                    g.FillRectangle(new SolidBrush(Color.FromArgb(200, 200, 200)), 100, 0, 100, 200);
                });
                var expected = new[]
                {
                    ("radioButtonBW", Color.Black, Color.White),
                    ("radioButtonGrayScale", Color.FromArgb(76, 76, 76), Color.FromArgb(200, 200, 200)),
                    ("radioButtonFullColour", Color.Red, Color.FromArgb(200, 200, 200)),
                };
                Image shown = null;
                // The depth is chosen before each sheet is added, so it applies to that sheet; the
                // window stays ready, so ReadyRaw runs only before the first.
                foreach (var (button, left, right) in expected)
                {
                    Find<RadioButton>(window, button).Checked = true;
                    if (shown == null)
                        ReadyRaw(window);
                    paper.Add(page, button + ".ppm");
                    // Passing the previous image makes NextImage wait for a new one rather than
                    // return the last.
                    shown = NextImage(window, shown);
                    Assert.Equal(left.ToArgb(), Centre(shown, 0.25f, 0.5f).ToArgb());
                    Assert.Equal(right.ToArgb(), Centre(shown, 0.75f, 0.5f).ToArgb());
                }
            });
        }

        [Theory]
        [MemberData(nameof(Windows))]
        public void DpiTellsTheDevice(Type windowType)
        {
            Run(windowType, (paper, window) =>
            {
                Find<RadioButton>(window, "radioButton300DPI").Checked = true;
                // The DPI reaches CyberSc as soon as the radio button changes, with no scan
                // needed.
                Assert.Equal(300, CyberSc.GetCurrentDPI());
                Find<RadioButton>(window, "radioButton200DPI").Checked = true;
                Assert.Equal(200, CyberSc.GetCurrentDPI());
            });
        }

        [Theory]
        [MemberData(nameof(Windows))]
        public void SensitivityReachesTheDeviceAndTheThresholdOnlyInBlackAndWhite(Type windowType)
        {
            Run(windowType, (paper, window) =>
            {
                Find<NumericUpDown>(window, "numericUpDownGamma").Value = 20;
                Assert.Equal(20, Device(ConfigSettings.CV_CAL_GET_GAMMA));
                Find<NumericUpDown>(window, "numericUpDownLight").Value = 40;
                Assert.Equal(40, Device(ConfigSettings.CV_CAL_GET_LIGHT));

                int threshold = Device(ConfigSettings.CV_CAL_GET_BW);
                // The new value is chosen to differ from the current one (101 if it is 100, else
                // 100), so an unwanted change would show.
                Find<NumericUpDown>(window, "numericUpDownBWThreshold").Value = threshold == 100 ? 101 : 100;
                // Outside black-and-white mode the device keeps its old threshold, and the status
                // line says why.
                Assert.Equal(threshold, Device(ConfigSettings.CV_CAL_GET_BW));
                Assert.Contains("B/W Threshold only applies in B/W mode", Status(window, "B/W Threshold"));

                Find<RadioButton>(window, "radioButtonBW").Checked = true;
                Find<NumericUpDown>(window, "numericUpDownBWThreshold").Value = 90;
                // Once black and white is chosen, the threshold reaches the device.
                Assert.Equal(90, Device(ConfigSettings.CV_CAL_GET_BW));
            });
        }

        [Theory]
        [MemberData(nameof(Windows))]
        public void StartPartScanDeliversThreePartsUntilReadyForScan(Type windowType)
        {
            Run(windowType, (paper, window) =>
            {
                // The 1800-row sheet has black rows 0 to 9, so the first part can be told from the
                // rest; it is sent as a grey PGM.
                var tall = Page(200, 1800, g => g.FillRectangle(Brushes.Black, 0, 0, 200, 10));
                ReadyRaw(window);
                Click(window, "partScanBtn");
                paper.Add(tall, "parts.pgm", grey: true);
                // 100 mm strips at 200 DPI: 787 rows, 787 rows, and the rest.
                Assert.True(Pump(() => Kept(window).Count == 3));
                // At 200 DPI, 100 mm is 100 / 25.4 * 200 = 787.4, or 787 rows; 1800 - 2 * 787 =
                // 226 rows are left for the last part.
                Assert.Equal(new[] { 787, 787, 226 }, Kept(window).Select(b => b.Height));
                Assert.Equal(0, Kept(window)[0].GetPixel(100, 5).R);

                // Ready for Scan ends part scanning, so the next sheet is kept whole at 1800 rows.
                Click(window, "StartScnBtn");
                paper.Add(tall, "whole.pgm", grey: true);
                Assert.True(Pump(() => Kept(window).Count == 4));
                Assert.Equal(1800, Kept(window)[3].Height);
            });
        }

        [Theory]
        [MemberData(nameof(Windows))]
        public void NextAndLastMoveThroughAtMostTwentyKeptScans(Type windowType)
        {
            Run(windowType, (paper, window) =>
            {
                ReadyRaw(window);
                // Sheet i is grey 10 * i all over.
                for (int i = 0; i < 20; i++)
                    paper.Add(Page(40, 40, g => { }, Color.FromArgb(10 * i, 10 * i, 10 * i)), $"s{i:00}.ppm");
                // The twenty sheets are grey 0, 10, ... 190, so each kept scan can be told apart
                // by one pixel.
                Assert.True(Pump(() => Kept(window).Count == 20));
                var oldest = Kept(window)[0];
                paper.Add(Page(40, 40, g => { }, Color.FromArgb(200, 200, 200)), "s20.ppm");
                // The 21st sheet, grey 200, pushes out the oldest: the list stays at 20, now
                // starts at grey 10, and the removed bitmap is disposed.
                Assert.True(Pump(() => Kept(window)[19].GetPixel(0, 0).R == 200));
                Assert.Equal(20, Kept(window).Count);
                Assert.Equal(10, Kept(window)[0].GetPixel(0, 0).R);
                Assert.Throws<ArgumentException>(() => oldest.Width);

                var next = Find<Button>(window, "nextImageBtn");
                var last = Find<Button>(window, "PreviousImageBtn");
                var box = Find<PictureBox>(window, "scannedImageBox");
                // The newest scan is on show, so Next is off, and 19 Last clicks reach the first
                // kept scan.
                Assert.False(next.Enabled);
                for (int i = 0; i < 19; i++)
                {
                    Assert.True(last.Enabled);
                    last.PerformClick();
                }
                Assert.False(last.Enabled);
                Assert.True(next.Enabled);
                // The first kept scan is grey 10, and one Next moves on to grey 20.
                Assert.Equal(10, Centre(box.Image, 0.5f, 0.5f).R);
                next.PerformClick();
                Assert.Equal(20, Centre(box.Image, 0.5f, 0.5f).R);
                Assert.True(last.Enabled);
            });
        }

        [Theory]
        [MemberData(nameof(Windows))]
        public void RejectPaperRejectsTheWaitingSheet(Type windowType)
        {
            Run(windowType, (paper, window) =>
            {
                ReadyRaw(window);
                // The scanner holds the sheet while stopped.
                Device(ConfigSettings.CV_CAL_STOPSCAN);
                paper.Add(Page(40, 40, g => { }), "a.ppm");
                Click(window, "rejectBtn");
                Assert.Equal(new[] { "a.ppm" }, paper.In("rejected"));
                Assert.Contains("Scan Aborted   ==>  User Abort", Status(window, "Scan Aborted"));
            });
        }

        [Theory]
        [MemberData(nameof(Windows))]
        public void FakeCpuLoadStartsAndStopsTheLoad(Type windowType)
        {
            Run(windowType, (paper, window) =>
            {
                // The load object is read from the private m_cpuEater field, and its IsRunning
                // property shows whether the load button switched it on or off.
                var eater = Field(window, "m_cpuEater");
                bool Running() => (bool)eater.GetType().GetProperty("IsRunning").GetValue(eater);
                Click(window, "loadBtn");
                Assert.True(Running());
                Click(window, "loadBtn");
                Assert.False(Running());
            });
        }

        [Theory]
        [MemberData(nameof(Windows))]
        public void PaperStatusShowsWhetherASheetWaits(Type windowType)
        {
            Run(windowType, (paper, window) =>
            {
                // The label shows "No Paper " or "Paper Detected " followed by m_statusMsg and
                // m_errorMsg, which are read again on every poll.
                string Messages() => (string)Field(window, "m_statusMsg") + (string)Field(window, "m_errorMsg");
                var label = Find<Label>(window, "paperLbl");
                Assert.True(Pump(() => label.Text == "No Paper " + Messages(), 5), label.Text);
                paper.Add(Page(40, 40, g => { }), "a.ppm");
                Assert.True(Pump(() => label.Text == "Paper Detected " + Messages(), 5), label.Text);
            });
        }

        [Theory]
        [MemberData(nameof(Windows))]
        public void DeviceReportsShowTheirTextAndMostForceAReinit(Type windowType)
        {
            Run(windowType, (paper, window) =>
            {
                ReadyRaw(window);
                // A file that is not a sheet makes the device report a debug message naming it,
                // and the window sets its reset flag.
                File.WriteAllText(Path.Combine(paper.Folder, "junk.pgm"), "not a sheet");
                Assert.Contains("Debug: Not a readable PGM/PPM sheet: junk.pgm", Status(window, "junk.pgm"));
                Assert.True((bool)Field(window, "m_Scanner_Needs_Reset"));

                // The window's error callback is taken by reflection and invoked directly; each
                // code is converted to the type of its first parameter.
                var report = (Delegate)Field(window, "m_errorReportCallback");
                var codeType = report.Method.GetParameters()[0].ParameterType;
                // Each row holds a report code, its text or none, the status the window must show,
                // and whether it must set the reset flag.
                var cases = new[]
                {
                    (code: 5, text: "4006381333931", shown: "Barcode Read: 4006381333931", reset: false),
                    (code: 6, text: "lamp", shown: "Debug: lamp", reset: true),
                    (code: 0, text: null, shown: "Scanner Not Connected", reset: true),
                    (code: 1, text: null, shown: "Scanner Calibration Error", reset: true),
                    (code: 13, text: null, shown: "Scan Aborted   ==>  User Abort", reset: false),
                    (code: 11, text: null, shown: "Barcode Checksum Error", reset: false),
                    (code: 4, text: null, shown: "Scanner Unknown Error", reset: true),
                };
                foreach (var c in cases)
                {
                    // The flag is cleared before each report, so the assertion sees only that
                    // report's effect.
                    SetField(window, "m_Scanner_Needs_Reset", false);
                    // The text goes over as a pointer to an ANSI string, or zero when there is
                    // none, and is freed once the callback returns.
                    IntPtr text = c.text == null ? IntPtr.Zero : Marshal.StringToHGlobalAnsi(c.text);
                    report.DynamicInvoke(Convert.ChangeType(c.code, codeType), (UIntPtr)(ulong)text.ToInt64());
                    Marshal.FreeHGlobal(text);
                    Assert.Contains(c.shown, Status(window, c.shown));
                    Assert.Equal(c.reset, (bool)Field(window, "m_Scanner_Needs_Reset"));
                }
            });
        }
    }
}
