using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CyberScExtend;
using Xunit;

// The scanner stand-in and CyberSc keep process-wide state, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScannerTests
{
    /// <summary>
    /// A paper folder for the scanner stand-in (CYBERSC_PAPER) and the sheets put in it.
    /// Disposing switches the scanner off and clears CyberSc's state.
    /// </summary>
    sealed class Paper : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "cybersc-" + Guid.NewGuid().ToString("N"));

        public Paper()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("CYBERSC_PAPER", Folder);
        }

        /// <summary>
        /// Writes the page as a PGM when grey is set, else as a PPM; the name appears only once the file is whole.
        /// </summary>
        public void Add(Bitmap page, string name, bool grey = false)
        {
            string temp = Path.Combine(Folder, "." + name);
            var bits = page.LockBits(new Rectangle(0, 0, page.Width, page.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            var row = new byte[page.Width * 3];
            using (var file = File.Create(temp))
            {
                var header = System.Text.Encoding.ASCII.GetBytes($"{(grey ? "P5" : "P6")}\n{page.Width} {page.Height}\n255\n");
                file.Write(header, 0, header.Length);
                for (int y = 0; y < page.Height; y++)
                {
                    Marshal.Copy(bits.Scan0 + y * bits.Stride, row, 0, row.Length);
                    for (int x = 0; x < page.Width; x++)
                    {
                        if (grey)
                            file.WriteByte(row[3 * x + 2]);
                        else
                            file.Write(new[] { row[3 * x + 2], row[3 * x + 1], row[3 * x] }, 0, 3);
                    }
                }
            }
            page.UnlockBits(bits);
            File.Move(temp, Path.Combine(Folder, name));
        }

        public string[] In(string subfolder)
        {
            string path = Path.Combine(Folder, subfolder);
            return Directory.Exists(path) ? Directory.GetFiles(path).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
        }

        public void Dispose()
        {
            CyberSc.SPOff();
            Sheets.Pump(() => false, 0.3);
            CyberSc.SResetCallbacks();
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }

    static class Sheets
    {
        static Sheets()
        {
            // Windows Forms sets up GTK 2 as it starts; OpenCvSharp's native library brings in
            // GTK 3, and GTK 2 refuses to start beside it, so Windows Forms starts first.
            Application.DoEvents();
        }

        /// <summary>
        /// A white page with what draw puts on it.
        /// </summary>
        public static Bitmap Page(int width, int height, Action<Graphics> draw, Color? background = null)
        {
            var page = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(page))
            {
                g.Clear(background ?? Color.White);
                draw(g);
            }
            return page;
        }

        public static Bitmap Barcode(string text, int width = 400, int height = 80)
        {
            var writer = new ZXing.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.CODE_128,
                Options = new ZXing.Common.EncodingOptions { Width = width, Height = height, Margin = 10 }
            };
            return writer.Write(text);
        }

        /// <summary>
        /// Runs the window's messages until done holds; false once seconds have gone by.
        /// </summary>
        public static bool Pump(Func<bool> done, double seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until)
            {
                Application.DoEvents();
                if (done())
                    return true;
                Thread.Sleep(10);
            }
            return done();
        }

        /// <summary>
        /// Opens a window of the given type over a new paper folder, runs test, then switches
        /// the scanner off and closes the window.
        /// </summary>
        public static void Run(Type windowType, Action<Paper, Form> test)
        {
            using (var paper = new Paper())
            {
                var window = (Form)Activator.CreateInstance(windowType);
                try
                {
                    window.Show();
                    Assert.True(Pump(() => window.IsHandleCreated && window.Visible, 10));
                    test(paper, window);
                }
                finally
                {
                    CyberSc.SPOff();
                    Pump(() => false, 0.3);
                    window.Close();
                    window.Dispose();
                }
            }
        }

        public static T Find<T>(Form window, string name) where T : Control
        {
            return (T)window.Controls.Find(name, true).Single();
        }

        public static void Click(Form window, string name)
        {
            Find<Button>(window, name).PerformClick();
        }

        public static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// The scans a window keeps for Show Next and Show Last.
        /// </summary>
        public static System.Collections.Generic.List<Bitmap> Kept(Form window)
        {
            return (System.Collections.Generic.List<Bitmap>)Field(window, "m_images");
        }

        public static void SetField(object owner, string name, object value)
        {
            owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, value);
        }

        /// <summary>
        /// Waits for the picture box to show an image other than before; returns it.
        /// </summary>
        public static Bitmap NextImage(Form window, Image before = null)
        {
            var box = Find<PictureBox>(window, "scannedImageBox");
            Assert.True(Pump(() => box.Image != null && box.Image != before), "no image arrived");
            return (Bitmap)box.Image;
        }

        /// <summary>
        /// The status line once the paper timer has shown text holding expected.
        /// </summary>
        public static string Status(Form window, string expected)
        {
            var label = Find<Label>(window, "paperLbl");
            Pump(() => label.Text.Contains(expected), 5);
            return label.Text;
        }

        public static int Device(ConfigSettings code, uint value = 0)
        {
            return CyberSc.SCalibrate((int)code, (UIntPtr)value);
        }

        /// <summary>
        /// The page scanned in the given colour mode and device code and pre-processed by CyberSc
        /// with the settings of the moment: the bitmap and barcode handed to the caller.
        /// </summary>
        public static (Bitmap, string) Processed(Bitmap page, uint colourMode = 96, uint device = 1)
        {
            Bitmap result = null;
            string barcode = null;
            var done = new ManualResetEventSlim();
            CyberSc.ProcessedScanCallback processed = (Bitmap bitmap, ref CyberImg data, string text) => { result = bitmap; barcode = text; done.Set(); };
            CyberSc.ErrorReportCallback error = (code, text) => { };
            using (var paper = new Paper())
            {
                Assert.NotEqual(0, CyberSc.SInitWithPreProcessing(processed, error));
                Device(ConfigSettings.CV_CAL_SET_RESO, colourMode);
                Device(ConfigSettings.CV_CAL_SET_DEV, device);
                Device(ConfigSettings.CV_CAL_STARTSCAN);
                paper.Add(page, colourMode == 96 ? "page.ppm" : "page.pgm", colourMode != 96);
                Assert.True(done.Wait(30000), "no processed scan arrived");
            }
            GC.KeepAlive(processed);
            GC.KeepAlive(error);
            return (result, barcode);
        }
    }
}
