using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using System.Runtime.InteropServices;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using ZXing;
using System.Diagnostics;
using System.Drawing.Drawing2D;

namespace CyberScExtend
{
    // Wrapper class for easy calling from C#
    public static class CyberSc
    {
        #region DllImports
        
        private const string DLL_NAME = "CyberSc.dll";

        [DllImport(DLL_NAME, EntryPoint = "ScSConfigPath", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ScSConfigPath(string configDir);

        [DllImport(DLL_NAME, EntryPoint = "ScPOff", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ScPOff();

        [DllImport(DLL_NAME, EntryPoint = "ScInit", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ScInit(ScanDataCallback fpFinScanning, ErrorReportCallback fpError);

        [DllImport(DLL_NAME, EntryPoint = "ScSCalibrate", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ScSCalibrate(int step, UIntPtr param);

        [DllImport(DLL_NAME, EntryPoint = "ScRejectPaper", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ScRejectPaper();

        [DllImport(DLL_NAME, EntryPoint = "ScSetupPartScan", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ScSetupPartScan([In, Out] int[] steps, int numSteps, ScanPartDataCallback fpPartScan);

        #endregion

        #region Delegates

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ErrorReportCallback(uint dwError, UIntPtr dwType);

        // Callback delegate that provides the processed image
        public delegate void ProcessedScanCallback(Bitmap bitmap, ref CyberImg data, string barcode);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ScanDataCallback(ref CyberImg data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool ScanPartDataCallback(ref CyberImg data);

        #endregion

        #region Configuration and State

        // Image processing settings
        private static bool m_removeWhiteSpecks = false;
        private static bool m_autoFillBlackEdges = false;
        private static bool m_autoDeSkew = true;
        private static bool m_autoCropScans = true;
        private static bool m_barcodeSearch = false;
        private static bool m_preserve1bppFormat = false;
        
        // Cropping settings
        private static int m_cropEdgeTolerance = 20;
        private static int m_cropNoiseFilterSize = 3;
        private static float m_defaultHorizMarginsPercent = 1.0f; // 1.0% of width removed from each side
        private static int? m_cropHorizontalBorderPixels = null; // NULL = use DPI-based defaults, otherwise exact pixel value
        private static int? m_cropVerticalBorderPixels = null; // NULL = use DPI-based defaults, otherwise exact pixel value
        private static int m_maxFillBlackEdgeWidth = 50;
        
        // Callback handling
        private static ProcessedScanCallback? m_externalProcessedCallback = null;
        private static ScanDataCallback? m_internalScanCallback = null;
        private static ScanDataCallback? m_directScanCallback = null;

        // The delegates last handed to the driver. They stay here, whatever the callers and
        // SResetCallbacks drop, so the driver never calls a collected delegate.
        private static ScanDataCallback? m_driverScanCallback = null;
        private static ErrorReportCallback? m_driverErrorCallback = null;
        private static ScanPartDataCallback? m_driverPartScanCallback = null;
        
        // Initialization state
        private static bool m_isInitialized = false;
        private static bool m_isPreProcessingMode = false;
        
        // Detected barcode from current image processing
        private static string? m_currentBarcode = null;

        // Grayscale palette for consistent color handling
        private static ColorPalette m_grayscalePalette;

        static CyberSc()
        {
            // Create grayscale palette once for consistency
            using (var tempBitmap = new Bitmap(1, 1, PixelFormat.Format8bppIndexed))
            {
                // Palette returns a copy, so the entries are edited on that copy and the copy is
                // cached; the temporary bitmap can then be disposed.
                var palette = tempBitmap.Palette;
                for (int i = 0; i < 256; i++)
                {
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                }
                m_grayscalePalette = palette;
            }
        }

        #endregion

        #region Public Wrapper Methods

        public static void SConfigPath(string configDir)
        {
            ScSConfigPath(configDir);
        }

        public static void SPOff()
        {
            ScPOff();
        }

        public static int SCalibrate(int step, UIntPtr param)
        {
            return ScSCalibrate(step, param);
        }

        public static void SRejectPaper()
        {
            ScRejectPaper();
        }

        public static void SSetupPartScan(int[] steps, int numSteps, ScanPartDataCallback fpPartScan)
        {
            m_driverPartScanCallback = fpPartScan;
            ScSetupPartScan(steps, numSteps, fpPartScan);
        }

        #endregion

        #region Initialization Methods

        /// <summary>
        /// Standard initialization - raw scan data callback only
        /// </summary>
        /// <param name="fpFinScanning">Callback function for raw scan data</param>
        /// <param name="fpError">Callback function for error reporting</param>
        /// <returns>Success/failure code</returns>
        public static int SInit(ScanDataCallback fpFinScanning, ErrorReportCallback fpError)
        {
            // If already initialized in pre-processing mode, don't allow switching back
            if (m_isInitialized && m_isPreProcessingMode)
            {
                // Returns 0 without touching the driver, so callers cannot tell this refusal apart
                // from a failed ScInit. SResetCallbacks clears the mode so another init is
                // possible.
                return 0; // Already initialized in incompatible mode
            }

            // Clear any pre-processing callbacks
            m_directScanCallback = fpFinScanning;
            m_externalProcessedCallback = null;
            m_internalScanCallback = null;
            m_isPreProcessingMode = false;

            // Initialize DLL with direct callback
            m_driverScanCallback = fpFinScanning;
            m_driverErrorCallback = fpError;
            var result = ScInit(fpFinScanning, fpError);
            
            // Update state on any non-zero result
            if (result != 0)
            {
                // Only a non-zero result marks the wrapper initialized; after a zero result the
                // callbacks set above stay in place but the mode can still be changed.
                m_isInitialized = true;
            }
            
            return result;
        }

        /// <summary>
        /// Pre-processing initialization mode - processes images automatically
        /// </summary>
        /// <param name="fpProcessedScanning">Callback function for processed scan data with barcode</param>
        /// <param name="fpError">Callback function for error reporting</param>
        /// <returns>Success/failure code</returns>
        public static int SInitWithPreProcessing(ProcessedScanCallback fpProcessedScanning, ErrorReportCallback fpError)
        {
            // If already initialized in normal mode, don't allow switching to pre-processing
            if (m_isInitialized && !m_isPreProcessingMode)
            {
                // Same rule as SInit: a wrapper already initialized in direct mode refuses
                // pre-processing mode and returns 0.
                return 0; // Already initialized in incompatible mode
            }

            // Store callbacks
            m_externalProcessedCallback = fpProcessedScanning;
            m_directScanCallback = null;

            // Create our wrapper callback that will do the pre-processing
            m_internalScanCallback = new ScanDataCallback((ref CyberImg data) =>
            {
                if (m_externalProcessedCallback != null)
                {
                    // Convert to Bitmap
                    var bitmap = CyberImgToBitmap(ref data);
                    if (bitmap != null)
                    {
                        // Clear any previous barcode
                        m_currentBarcode = null;
                        
                        // Process the image
                        var processedBitmap = PreProcessScans(bitmap);
                        bitmap.Dispose();
                        
                        // Invoke user callback with processed bitmap and detected barcode
                        m_externalProcessedCallback(processedBitmap, ref data, m_currentBarcode);
                        
                        // Don't dispose processedBitmap - user now owns it
                        // User is responsible for disposing the bitmap they receive
                    }
                    // Don't call user callback if image conversion failed
                }
            });

            // Set mode and initialize with internal wrapper
            m_isPreProcessingMode = true;
            // The mode flag is set before ScInit, so it stays true even when initialization fails.
            m_driverScanCallback = m_internalScanCallback;
            m_driverErrorCallback = fpError;
            var result = ScInit(m_internalScanCallback, fpError);
            
            // Update state on any non-zero result
            if (result != 0)
            {
                m_isInitialized = true;
            }
            
            return result;
        }

        /// <summary>
        /// Set image processing options for pre-processing mode
        /// </summary>
        /// <param name="removeWhiteSpecks">Remove white specks (salt noise)</param>
        /// <param name="autoFillBlackEdges">Auto fill black edges with white</param>
        /// <param name="searchForBarcodes">Search for and detect barcodes</param>
        /// <param name="autoDeSkew">Automatically straighten skewed documents (default: true)</param>
        /// <param name="autoCropScans">Automatically crop document edges (default: true)</param>
        /// <param name="preserve1bppFormat">Preserve 1 bit per pixel format (avoids grayscale conversion, default: false)</param>
        /// <param name="cropEdgeTolerance">Tolerance for finding edges during cropping (default: 20)</param>
        /// <param name="cropNoiseFilterSize">Noise filter size for cropping (default: 3)</param>
        /// <param name="defaultHorizMarginsPercent">Horizontal margins to remove from each side as percentage of width (default: 1.0%)</param>
        /// <param name="cropHorizontalBorderPixels">Exact horizontal border pixels to trim (NULL = use DPI-based defaults)</param>
        /// <param name="cropVerticalBorderPixels">Exact vertical border pixels to trim (NULL = use DPI-based defaults)</param>
        public static void SetImageProcessingSettings(
            bool removeWhiteSpecks = false,
            bool autoFillBlackEdges = false,
            bool searchForBarcodes = false,
            bool autoDeSkew = true,
            bool autoCropScans = true,
            bool preserve1bppFormat = false,
            int cropEdgeTolerance = 20,
            int cropNoiseFilterSize = 3,
            float defaultHorizMarginsPercent = 1f,
            int? cropHorizontalBorderPixels = null,
            int? cropVerticalBorderPixels = null,
            int maxFillBlackEdgeWidth = 50)
        {
            m_removeWhiteSpecks = removeWhiteSpecks;
            m_autoFillBlackEdges = autoFillBlackEdges;
            m_barcodeSearch = searchForBarcodes;
            m_autoDeSkew = autoDeSkew;
            m_autoCropScans = autoCropScans;
            m_preserve1bppFormat = preserve1bppFormat;
            m_cropEdgeTolerance = cropEdgeTolerance;
            m_cropNoiseFilterSize = cropNoiseFilterSize;
            m_defaultHorizMarginsPercent = defaultHorizMarginsPercent;
            m_cropHorizontalBorderPixels = cropHorizontalBorderPixels;
            m_cropVerticalBorderPixels = cropVerticalBorderPixels;
            m_maxFillBlackEdgeWidth = maxFillBlackEdgeWidth;
        }

        /// <summary>
        /// Get current initialization mode (for debugging/status)
        /// </summary>
        public static int GetInitMode()
        {
            if (!m_isInitialized) return 0;
            return m_isPreProcessingMode ? 2 : 1;
        }

        /// <summary>
        /// Reset initialization state (for testing or reinitialization)
        /// Note: This doesn't actually call ScExit, just resets the wrapper state
        /// </summary>
        public static void SResetCallbacks()
        {
            m_isInitialized = false;
            m_isPreProcessingMode = false;
            m_externalProcessedCallback = null;
            m_internalScanCallback = null;
            m_directScanCallback = null;
        }

        #endregion

        #region Core Image Processing Methods

        /// <summary>
        /// Complete image processing pipeline that processes the scan directly and returns processed bitmap to user
        /// </summary>
        private static Bitmap PreProcessScans(Bitmap bitmap)
        {
            // Flip top to bottom for processing
            bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
            
            // Convert to EmguCV Image
            Image<Bgr, byte> scanImage = bitmap.ToImage<Bgr, byte>();
            var fullScanImage = scanImage;
            
            // Get original format for final conversion back
            bool isOriginal1bpp = bitmap.PixelFormat == PixelFormat.Format1bppIndexed;
            // The format is read before conversion to BGR, since processing always works on three
            // channels and the result is converted back from this flag.
            bool isOriginalGrayscale = bitmap.PixelFormat == PixelFormat.Format8bppIndexed;
            
            var DPI = GetCurrentDPI();

            ImageProcess.DebugWriteLine("------------ Starting image processing --------- ");
            ImageProcess.DebugWriteLine($"==> Image Size : {scanImage.Width} , {scanImage.Height},   DPI: {DPI},  is Greyscale = {isOriginalGrayscale},  is 1 Bit B/W = {isOriginal1bpp}");

            var start = DateTime.Now;
            var timer = DateTime.Now;

            // 1. Remove White Specks (if enabled)
            if (m_removeWhiteSpecks)
            {
                // A 3x3 kernel at 200 DPI and 5x5 otherwise, so the speck size removed scales
                // roughly with resolution.
                var kernel = DPI == 200 ? new Size(3, 3) : new Size(5, 5);
                ImageProcess.RemoveWhiteSpecks(scanImage, kernel);
                timer = DateTime.Now;
                ImageProcess.DebugWriteLine($"==> RemoveWhiteSpecks took {(timer - start).TotalMilliseconds} ms");
            }

            // 2. Remove margins on left and right (if a margin percentage is set)
            if (m_defaultHorizMarginsPercent > 0)
            {
                // Calculate the width to keep (remove default horizontal margins from each side)
                int keepWidth = (int)((1 - 2 * m_defaultHorizMarginsPercent / 100f) * scanImage.Width);
                int leftOffset = (int)((m_defaultHorizMarginsPercent / 100f) * scanImage.Width);
                
                // Create rectangle to keep the middle portion
                var keepRect = new Rectangle(leftOffset, 0, keepWidth, scanImage.Height);
                
                // Ensure the rectangle is within bounds
                keepRect.Intersect(new Rectangle(0, 0, scanImage.Width, scanImage.Height));
                
                // Crop the middle portion
                scanImage = scanImage.GetSubRect(keepRect);
            }
            Image<Bgr, byte> processedImage = scanImage;

            // 3. Auto DeSkew (if enabled)
            if (m_autoDeSkew)
            {
                var skewAngle = ImageProcess.GetSkewAngle(scanImage);
                // Rotation fills the exposed corners with black, which the later black-edge fill
                // step can replace with white.
                processedImage = scanImage.Rotate(skewAngle, new Bgr(0, 0, 0), true);
                var timer2 = DateTime.Now;
                ImageProcess.DebugWriteLine($"==> Deskew took {(timer2 - timer).TotalMilliseconds} ms, Skew Angle: {skewAngle}");
            }
            var uncroppedImage = processedImage;
            var timer3 = DateTime.Now;

            // 4. Auto Crop Scans (if enabled)  - Uses image gradients to detect transition borders on all 4 sides
            if (m_autoCropScans)
            {
                var (cropRect, edgePoints) = ImageProcess.GetSimpleCropSizeAfterDeskew(
                    processedImage,
                    DPI,
                    m_cropEdgeTolerance,
                    m_cropNoiseFilterSize, 
                    m_cropHorizontalBorderPixels,
                    m_cropVerticalBorderPixels
                );
                
                // An empty rectangle from edge detection leaves the deskewed image uncropped.
                if (!cropRect.IsEmpty)
                {
                    // Ensure rectangle is within bounds
                    cropRect.Intersect(new Rectangle(0, 0, processedImage.Width, processedImage.Height));
                    processedImage = processedImage.GetSubRect(cropRect);
                }
                var timer2 = DateTime.Now;
                ImageProcess.DebugWriteLine($"==> Cropping took {(timer2 - timer3).TotalMilliseconds} ms");
            }
            var timer4 = DateTime.Now;

            // 5. Auto Fill Black Edges (if enabled)
            if (m_autoFillBlackEdges)
            {
                // A width of zero or less is raised to 1 so the edge fill always has at least one
                // pixel to work with.
                int maxStrip = m_maxFillBlackEdgeWidth > 0 ? m_maxFillBlackEdgeWidth : 1;
                ImageProcess.ReplaceBlackEdges_BorderFillStrip(processedImage, DPI, maxStrip);
                var timer2 = DateTime.Now;
                ImageProcess.DebugWriteLine($"==> FillBlackEdges took {(timer2 - timer4).TotalMilliseconds} ms");
            }
            var timer5 = DateTime.Now;

            // 6. Barcode Search (if enabled) - does not modify image, just detects barcodes
            if (m_barcodeSearch)
            {
                string? detectedBarcode = ImageProcess.SearchForBarcode(ref processedImage);
                if (!string.IsNullOrEmpty(detectedBarcode))
                {
                    m_currentBarcode = detectedBarcode;
                }
                var timer2 = DateTime.Now;
                ImageProcess.DebugWriteLine($"==> Barcode search took {(timer2 - timer5).TotalMilliseconds} ms");
            }

            // Convert back to Bitmap, preserving original format if needed
            if (isOriginalGrayscale || (!m_preserve1bppFormat && isOriginal1bpp))
            {
                ImageProcess.DebugWriteLine($"==> Converting BGR back to Grayscale. 1 Bpp original = {isOriginal1bpp}, 8 Bpp original = {isOriginalGrayscale}");
                // Convert back to grayscale and then to bitmap
                var grayImage = processedImage.Convert<Gray, byte>();
                bitmap = grayImage.ToBitmap();
                // Apply consistent grayscale palette
                bitmap.Palette = m_grayscalePalette;
                grayImage.Dispose();
            }
            else if (isOriginal1bpp)
            {
                // Convert back to 1bpp
                ImageProcess.DebugWriteLine("==> Converting BGR back to 1 bit B/W");
                var grayImage = processedImage.Convert<Gray, byte>();
                // Apply threshold to get back to 1bpp
                var binaryImage = grayImage.ThresholdBinary(new Gray(128), new Gray(255));
                var tempBitmap = binaryImage.ToBitmap();
                bitmap = ImageProcess.ConvertTo1bpp(tempBitmap);
                tempBitmap.Dispose(); 
                binaryImage.Dispose(); 
                grayImage.Dispose(); 
            }
            else
            {
                // Keep as color
                bitmap = processedImage.ToBitmap();
            }

            // The images made on the way, crops before the images they view, are released once
            // the bitmap is made; one standing under two names is disposed twice, which is allowed.
            processedImage.Dispose();
            uncroppedImage.Dispose();
            scanImage.Dispose();
            fullScanImage.Dispose();
            
            return bitmap;
        }

        /// <summary>
        /// Get current DPI from scanner calibration (200 or 300)
        /// </summary>
        public static int GetCurrentDPI()
        {
            try
            {
                // CV_CAL_GET_DEV returns the device code. EDEV200A4_1728 and EDEV300A4_2592 map to
                // 200 and 300 DPI; any other code, or an exception, gives 200.
                int resolution = ScSCalibrate((int)ConfigSettings.CV_CAL_GET_DEV, UIntPtr.Zero);
                // Map DLL raw values to DPI: 1 = 200 DPI, 3 = 300 DPI
                switch ((DeviceCode)resolution)
                {
                    case DeviceCode.EDEV200A4_1728:
                        return 200;
                    case DeviceCode.EDEV300A4_2592:
                        return 300;
                    default:
                        return 200; // Default to 200 DPI if unknown value
                }
            }
            catch
            {
                return 200; // Default to 200 if calibration fails
            }
        }

        #endregion

        #region Data Conversion Methods

        /// <summary>
        /// Convert a UIntPtr (as passed by the DLL callback) pointing to a native C string into a managed string.
        /// </summary>
        public static string? GetCallbackString(UIntPtr dwType)
        {
            // Returns null for a zero pointer or a failed read, so callers must handle null.
            if (dwType == UIntPtr.Zero)
                return null;

            try
            {
                // Goes through ToUInt64 and long so the pointer value is kept whole on 64-bit
                // processes.
                var ptr = new IntPtr((long)dwType.ToUInt64());
                return Marshal.PtrToStringAnsi(ptr);
            }
            catch
            {
                return null;
            }
        }

        public static Bitmap? CyberImgToBitmap(ref CyberImg data)
        {
            // A null pixel pointer or a zero width or height yields null, and the pre-processing
            // wrapper then skips the user callback for that scan.
            if (data.pIm == IntPtr.Zero || data.wWid == 0 || data.wHei == 0)
                return null;

            try
            {
                int width = data.wWid;
                int height = data.wHei;
                int sourceStride = data.wWidBy;

                PixelFormat format;
                // bPlanes is treated as bits per pixel when wNoClr is 1: 1 gives 1bpp, 8 gives
                // 8bpp grayscale; every other combination falls back to 24bpp RGB.
                if (data.bPlanes == 1 && data.wNoClr == 1)
                {
                    format = PixelFormat.Format1bppIndexed;
                }
                else if (data.bPlanes == 8 && data.wNoClr == 1)
                {
                    format = PixelFormat.Format8bppIndexed;
                }
                else if (data.wNoClr == 3)
                {
                    format = PixelFormat.Format24bppRgb;
                }
                else
                {
                    format = PixelFormat.Format24bppRgb;
                }

                // The bitmap owns its own pixel memory, so the native buffer behind pIm is only
                // read during this call and is not referenced afterwards.
                Bitmap bitmap = new Bitmap(width, height, format);

                // Set grayscale palette for grayscale images
                if (format == PixelFormat.Format8bppIndexed)
                {
                    // Use the cached grayscale palette
                    bitmap.Palette = m_grayscalePalette;
                }

                BitmapData bitmapData = bitmap.LockBits(
                    new Rectangle(0, 0, width, height),
                    ImageLockMode.WriteOnly,
                    format);

                // Copy row by row
                unsafe
                {
                    byte* src = (byte*)data.pIm.ToPointer();
                    byte* dst = (byte*)bitmapData.Scan0.ToPointer();
                    for (int y = 0; y < height; y++)
                    {
                        // Copies at most the shorter of the two row strides per row, so a native
                        // row wider than the bitmap row is truncated and a narrower one leaves the
                        // tail of the bitmap row as allocated. Example: source stride 1700 and
                        // bitmap stride 1704 copies 1700 bytes per row.
                        Buffer.MemoryCopy(src + y * sourceStride, dst + y * bitmapData.Stride, bitmapData.Stride, Math.Min(sourceStride, bitmapData.Stride));
                    }
                }

                bitmap.UnlockBits(bitmapData);
                return bitmap;
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
