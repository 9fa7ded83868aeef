/*
 * Starts the scanner demo by running MainWindow on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace ScanDemo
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
