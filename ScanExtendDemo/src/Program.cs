/*
 * Starts the extended scanner demo by running MainWindow on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace ScanExtendDemo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainWindow());
        }
    }
}
