/*
 * Declares cdecl entry points into CyberSc.dll and the delegate types the native library calls
 * back through. ScInit registers a callback that receives a finished CyberImg by reference and
 * another for errors; ScSetupPartScan registers a per-part callback along with a step array. The
 * delegate instances must stay referenced from managed code while native code can still call them.
 */
using System;

using System.Runtime.InteropServices;
using CyberScExtend;

namespace ScanDemo
{
    class CyberCs
    {
        // error report callback type
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ErrorReportCallback(int error, UIntPtr type);

        // Scan image data callback
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ScanDataCallback(ref CyberImg data);

        /// <summary>
        /// The bool result is marshalled by default as a four-byte Win32 BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool ScanPartDataCallback(ref CyberImg data);

        [DllImport("CyberSc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ScInit(
            ScanDataCallback fpFinScanning,
            ErrorReportCallback fpError);

        /// <summary>
        /// With In and Out, any values the native side writes into steps are copied back to the
        /// managed array.
        /// </summary>
        [DllImport("CyberSc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ScSetupPartScan([In, Out] int[] steps, int numSteps, ScanPartDataCallback fpPartScan);

        [DllImport("CyberSc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ScSCalibrate(ConfigSettings step, int param);

        [DllImport("CyberSc.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ScRejectPaper();
    }
}
