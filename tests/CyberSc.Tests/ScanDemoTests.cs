using System.Drawing;
using System.Windows.Forms;
using CyberScExtend;
using Xunit;
using static ScannerTests.Sheets;

namespace ScannerTests
{
    /// <summary>
    /// 002_ScanDemo's window, driven as a user does, the scanner stand-in feeding it sheets.
    /// </summary>
    public class ScanDemoTests
    {
        static Bitmap BarOnTop()
        {
            return Page(400, 560, g => g.FillRectangle(Brushes.Black, 40, 40, 320, 40));
        }

        [Fact]
        public void StartInitialisesTheScanner()
        {
            using (var paper = new Paper())
            {
                var window = Open<ScanDemo.MainWindow>();
                Assert.Contains("No Paper   ==>  Scanner Initialized:  DLL Internal version: 3", Status(window, "Initialized"));
                Close(window);
            }
        }

        [Fact]
        public void ReadyForScanShowsTheSheetUprightAtTheBoxHeight()
        {
            using (var paper = new Paper())
            {
                var window = Open<ScanDemo.MainWindow>();
                paper.Add(BarOnTop(), "a.ppm");
                Click(window, "StartScnBtn");
                var shown = NextImage(window);
                Assert.Equal(Find<PictureBox>(window, "scannedImageBox").Height, shown.Height);
                Assert.Equal((int)(shown.Height * 400 / 560f), shown.Width);
                Assert.True(shown.GetPixel(shown.Width / 2, shown.Height * 60 / 560).R < 50, "the bar is not at the top");
                Assert.True(shown.GetPixel(shown.Width / 2, shown.Height * 500 / 560).R > 200);
                Assert.Contains("Scanner Ready", Status(window, "Scanner Ready"));
                Assert.True(Find<Button>(window, "partScanBtn").Enabled);
                Assert.Equal(new[] { "a.ppm" }, paper.In("scanned"));
                Close(window);
            }
        }
    }
}
