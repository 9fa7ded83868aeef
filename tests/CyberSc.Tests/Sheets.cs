using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CyberScExtend;
using Xunit;

// The scanner stand-in and CyberSc keep process-wide state, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyberSc.Tests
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
            using (var file = File.Create(temp))
            {
                var header = System.Text.Encoding.ASCII.GetBytes($"{(grey ? "P5" : "P6")}\n{page.Width} {page.Height}\n255\n");
                file.Write(header, 0, header.Length);
                for (int y = 0; y < page.Height; y++)
                    for (int x = 0; x < page.Width; x++)
                    {
                        Color c = page.GetPixel(x, y);
                        if (grey)
                            file.WriteByte(c.R);
                        else
                            file.Write(new[] { c.R, c.G, c.B }, 0, 3);
                    }
            }
            File.Move(temp, Path.Combine(Folder, name));
        }

        public string[] In(string subfolder)
        {
            string path = Path.Combine(Folder, subfolder);
            return Directory.Exists(path) ? Directory.GetFiles(path).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
        }

        public void Dispose()
        {
            CyberScExtend.CyberSc.SPOff();
            Sheets.Pump(() => false, 0.3);
            CyberScExtend.CyberSc.SResetCallbacks();
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }

    static class Sheets
    {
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

        public static T Open<T>() where T : Form, new()
        {
            var window = new T();
            window.Show();
            Pump(() => window.IsHandleCreated && window.Visible, 10);
            return window;
        }

        public static void Close(Form window)
        {
            CyberScExtend.CyberSc.SPOff();
            Pump(() => false, 0.3);
            window.Close();
            window.Dispose();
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

        public static int Device(ConfigSettings code)
        {
            return CyberScExtend.CyberSc.SCalibrate((int)code, UIntPtr.Zero);
        }
    }
}
