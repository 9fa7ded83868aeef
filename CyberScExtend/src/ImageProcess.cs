/*
 * Helpers for cleaning and reading scanned page images: binarising to 1bpp, estimating skew,
 * painting dark border strips with the page background, finding a crop rectangle, drawing a debug
 * overlay of that crop, and decoding a barcode. The crop path runs an Otsu mask through an
 * overlapping block scan to get a content box, then widens it to enclose dark square reference
 * marks found near the top and bottom of the page. The barcode path tries narrow bands at the page
 * edges, first on the image as given and then on a copy rotated 90 degrees clockwise, and stops at
 * the first non-empty result. The shared state is the kernel cache and the debug flag that filters
 * console output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using ZXing;

namespace CyberScExtend
{
    /// <summary>
    /// Static helper class with no instance state; the kernel cache is its only shared mutable
    /// data.
    /// </summary>
    internal static class ImageProcess
    {
        /// <summary>
        /// Maps a kernel side length to its structuring element. An entry is created on first
        /// request and kept; nothing in this class removes or disposes entries.
        /// </summary>
        private static readonly Dictionary<int, Mat> m_closingKernelCache = new Dictionary<int, Mat>();
        /// <summary>
        /// Readonly and false, so every message logged with showExtraDebugInfo set to true is
        /// dropped unless this initialiser is changed.
        /// </summary>
        private static readonly bool ExtraDebugInfoEnabled = false;

        /// <summary>
        /// Writes to the console with a fixed prefix. Messages flagged as extra are printed only
        /// when ExtraDebugInfoEnabled is set; all other messages are always printed.
        /// </summary>
        internal static void DebugWriteLine(string msg, bool showExtraDebugInfo = false)
        {
            string msgText = "[CyberScExtend Debug]: ";
            if (showExtraDebugInfo)
            {
                if (ExtraDebugInfoEnabled)
                    Console.WriteLine(msgText + msg);
            }
            else
                Console.WriteLine(msgText + msg);
        }

        /// <summary>
        /// Thresholds each pixel into a new 1bpp indexed bitmap. If the source is already 1bpp the
        /// same instance is returned rather than a copy, so a caller that disposes both the input
        /// and the result must check for that case first.
        /// </summary>
        internal static Bitmap ConvertTo1bpp(Bitmap source)
        {
            if (source == null) throw new ArgumentNullException("source");

            if (source.PixelFormat == PixelFormat.Format1bppIndexed) return source;

            int w = source.Width, h = source.Height;
            var dst = new Bitmap(w, h, PixelFormat.Format1bppIndexed);

            // Locks the source in its own pixel format so the bytes read below keep the layout the
            // per-format branches expect.
            var srcData = source.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, source.PixelFormat);
            var dstData = dst.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);

            try
            {
                unsafe
                {
                    byte* srcPtr = (byte*)srcData.Scan0;
                    byte* dstPtr = (byte*)dstData.Scan0;

                    int srcStride = srcData.Stride;
                    int dstStride = dstData.Stride;

                    // Rows are addressed through Stride rather than width, because GDI+ pads each
                    // row to a 4-byte boundary.
                    for (int y = 0; y < h; y++)
                    {
                        byte* srcRow = srcPtr + y * srcStride;
                        byte* dstRow = dstPtr + y * dstStride;

                        // Clear output row
                        for (int i = 0; i < dstStride; i++) dstRow[i] = 0;

                        for (int x = 0; x < w; x++)
                        {
                            byte gray;

                            // An 8bpp indexed value is used directly as the gray level, without
                            // looking it up in the palette.
                            if (source.PixelFormat == PixelFormat.Format8bppIndexed)
                            {
                                // Already 8-bit grayscale
                                gray = srcRow[x];
                            }
                            else if (source.PixelFormat == PixelFormat.Format24bppRgb)
                            {
                                // BGR
                                byte b = srcRow[x * 3 + 0];
                                byte g = srcRow[x * 3 + 1];
                                byte r = srcRow[x * 3 + 2];
                                // Uses a plain channel average, not luminance weights. For
                                // example, R=200, G=100, B=30 gives 110, which is not above 128,
                                // so the output bit stays clear.
                                gray = (byte)((r + g + b) / 3);
                            }
                            else if (source.PixelFormat == PixelFormat.Format32bppArgb ||
                                     source.PixelFormat == PixelFormat.Format32bppRgb)
                            {
                                // BGRA
                                byte b = srcRow[x * 4 + 0];
                                byte g = srcRow[x * 4 + 1];
                                byte r = srcRow[x * 4 + 2];
                                gray = (byte)((r + g + b) / 3);
                            }
                            else
                            {
                                // Every pixel of an unsupported format becomes 255 and passes the
                                // threshold below, so such inputs produce an output with all bits
                                // set.
                                gray = 255; // fallback
                            }

                            // The test is strictly greater than, so a gray level of exactly 128
                            // stays dark and 129 becomes light.
                            if (gray > 128)
                            {
                                // Bits are packed most significant first: x=10 goes to byte 1, bit
                                // 7-2=5, which is mask 0x20.
                                int byteIndex = x / 8;
                                int bitIndex = 7 - (x % 8);
                                dstRow[byteIndex] |= (byte)(1 << bitIndex);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Unlocking happens in finally so that neither bitmap stays locked if the pixel
                // loop throws.
                dst.UnlockBits(dstData);
                source.UnlockBits(srcData);
            }

            return dst;
        }

        /// <summary>
        /// Computes the crop rectangle for a page, together with the centres of any reference
        /// squares. Otsu turns the page into a mask with paper at 255. Blocks are then scanned in
        /// half-overlapping steps, and every block that is mostly paper widens the bounding box.
        /// The box is moved by the scaled borders and then widened to enclose the rectangle spanned
        /// by the reference squares. The caller keeps ownership of image; the intermediate images
        /// are disposed on both return paths.
        /// </summary>
        internal static (Rectangle, List<Point>) GetSimpleCropSizeAfterDeskew(Image<Bgr, byte> image, int dpi = 200, int edgeTolerance = 20, int noiseFilterSize = 3, int? horizontalBorderBase = null, int? verticalBorderBase = null)
        {
            int width = image.Width;
            int height = image.Height;
            int horizontalBorder, verticalBorder;

            var grayImage = image.Convert<Gray, byte>();
            var binaryImage = new Image<Gray, byte>(grayImage.Size);

            // Apply Otsu thresholding to find the optimal threshold
            double otsuThreshold = CvInvoke.Threshold(grayImage, binaryImage, 0, 255, ThresholdType.Otsu);
            var mask = binaryImage.Clone();
            DebugWriteLine(
                $"[SimpleCrop] Using Otsu Binary content mask (otsuThreshold={otsuThreshold:F0}), paper=255",
                false);

            // Block must contain at least 50% bright (paper) pixels to be classified as content
            int contentThreshold = 128;              // mask value: 255 = paper

            // Sizes are tuned at 200 dpi and scaled linearly for other resolutions.
            float scaleFactor = dpi / 200.0f;
            // The block size is forced to be odd. At 200 dpi with noiseFilterSize 3: 3+1=4, which
            // is even, so it becomes 5. At 300 dpi: round(4.5) is 5, plus 1 gives 6, which becomes
            // 7.
            int blockSize = (int)Math.Round(noiseFilterSize * scaleFactor, MidpointRounding.AwayFromZero) + 1;
            if (blockSize % 2 == 0)
                blockSize += 1;

            // Without a base, the border is negative. For example, blockSize 5 gives -6, so
            // subtracting it below moves the edges inward by 6 pixels. With base 30 at 300 dpi the
            // border is 45 pixels outward.
            horizontalBorder = horizontalBorderBase == null ? -(blockSize + 1) : (int)(((int)horizontalBorderBase) * scaleFactor);
            verticalBorder = verticalBorderBase == null ? -(blockSize + 1) : (int)(((int)verticalBorderBase) * scaleFactor);
            DebugWriteLine($"[SimpleCrop] BlockSize : {blockSize}, Horizontal Border: {horizontalBorder}, Vertical Border: {verticalBorder}", false);

            // A strict majority of the block is required. For a 5x5 block, 25/2+1 gives 13 paper
            // pixels.
            int requiredContentPixels = blockSize * blockSize / 2 + 1;

            // The minimums start past the image and the maximums at -1, so a value of -1 after the
            // scan means no block qualified.
            int minX = width;
            int minY = height;
            int maxX = -1;
            int maxY = -1;

            byte[,,] grayData = mask.Data;

            // Debug: check if black row/column exists at image bounds
            int testY = height - 100;
            int testX = width / 2;
            if (testY >= 0 && testY < height && testX >= 0 && testX < width)
            {
                byte val = grayData[testY, testX, 0];
                bool blocked = val > contentThreshold;
                DebugWriteLine(
                    $"[SimpleCrop] looking for non black block at form bottom -({testX},{testY}) = {val}, threshold={contentThreshold}, detected={blocked}",
                    true);
                int testX2 = width - 100;
                if (testX2 >= 0 && testX2 < width)
                {
                    val = grayData[height / 2, testX2, 0];
                    blocked = val > contentThreshold;
                    DebugWriteLine(
                        $"[SimpleCrop] looking for non black block outside form - ({testX2},{testY}) = {val}, threshold={contentThreshold}, detected={blocked}",
                        true);

                }
            }

            // Search for content bounding box using block-based detection
            // Use overlapping blocks so we don't miss small elements between blocks
            int maxX2 = width - blockSize;
            int maxY2 = height - blockSize;
            // Half-block steps make neighbouring blocks overlap. For blockSize 5 the step is 2.
            int step = Math.Max(1, blockSize / 2);




            for (int y = 0; y <= maxY2; y += step)
            {
                for (int x = 0; x <= maxX2; x += step)
                {
                    ProcessBlockFast(x, y);
                }
            }

            // Make sure the last row and the last column of blocks are covered
            for (int x = 0; x <= maxX2; x += step)
            {
                ProcessBlockFast(x, maxY2);
            }
            for (int y = 0; y <= maxY2; y += step)
            {
                ProcessBlockFast(maxX2, y);
            }

            ProcessBlockFast(maxX2, maxY2);

            (Rectangle nonexpandedRect, List<Point> refPoints) = GetReferencePointsData(binaryImage,grayImage);

            // This holds only if at least one block qualified as content.
            if (maxX >= 0 && maxY >= 0 && minX < width && minY < height)
            {

                // Applies the borders and clamps to the image. Right and bottom are inclusive
                // pixel coordinates here.
                int x = Math.Max(0, minX - horizontalBorder);
                int y = Math.Max(0, minY - verticalBorder);
                int right = Math.Min(width - 1, maxX + horizontalBorder);
                int bottom = Math.Min(height - 1, maxY + verticalBorder);

                // Adds 1 because FromLTRB expects exclusive right and bottom edges, while right
                // and bottom hold the last included pixel.
                Rectangle cropRect = Rectangle.FromLTRB(x, y, right + 1, bottom + 1);

                if (!nonexpandedRect.IsEmpty)
                {
                    DebugWriteLine($"[SimpleCrop] ==> min rect from ref Points, top Left={nonexpandedRect.X},{nonexpandedRect.Y} ==> size={nonexpandedRect.Width}x{nonexpandedRect.Height}", false);
                    // The left and top become the smaller of the content box and reference
                    // rectangle values. Width and height are then measured from there to whichever
                    // right or bottom edge lies further out. For example, x=50, right=1650 and a
                    // reference rectangle from 30 to 1700 give refX=30 and refWidth=1670.
                    int refX = nonexpandedRect.X < x ? nonexpandedRect.X : x;
                    int refY = nonexpandedRect.Y < y ? nonexpandedRect.Y : y;
                    int refWidth = right > (nonexpandedRect.Width + nonexpandedRect.X) ? right - refX : (nonexpandedRect.Width + nonexpandedRect.X) - refX;
                    int refHeight = bottom > (nonexpandedRect.Height + nonexpandedRect.Y) ? bottom - refY : (nonexpandedRect.Height + nonexpandedRect.Y) - refY;
                    cropRect = new Rectangle(refX, refY, refWidth, refHeight);

                }

                DebugWriteLine($"[SimpleCrop] ==> Final cropping rect, top Left={cropRect.X},{cropRect.Y} ==> size={cropRect.Width}x{cropRect.Height}", false);

                grayImage.Dispose();
                binaryImage.Dispose();
                mask.Dispose();
                return (cropRect, refPoints);
            }

            // Fallback to full image if no content found
            grayImage.Dispose();
            binaryImage.Dispose();
            mask.Dispose();
            return (new Rectangle(0, 0, width, height), refPoints);

            // Counts paper pixels in the block whose top-left is (x, y) and stops as soon as the
            // majority count is reached. The caller must keep the block inside the image.
            bool IsContentBlock(int x, int y)
            {
                int count = 0;
                for (int py = y; py < y + blockSize; py++)
                {
                    for (int px = x; px < x + blockSize; px++)
                    {
                        if (grayData[py, px, 0] > contentThreshold)
                        {
                            count++;
                            if (count >= requiredContentPixels) return true;
                        }
                    }
                }
                return false;
            }

            // Widens the shared bounding box with a qualifying block. The maximums use the block's
            // last pixel (inclusive), which matches the inclusive handling in the crop step.
            void ProcessBlockFast(int x, int y)
            {
                if (!IsContentBlock(x, y)) return;

                if (x < minX) minX = x;
                if (y < minY) minY = y;
                int blockRight = x + blockSize - 1;
                int blockBottom = y + blockSize - 1;
                if (blockRight > maxX) maxX = blockRight;
                if (blockBottom > maxY) maxY = blockBottom;
            }
        }

        /// <summary>
        /// Picks the mask polarity, searches it for reference squares and returns their centres
        /// along with the rectangle that spans them.
        /// </summary>
        private static (Rectangle, List<Point>) GetReferencePointsData(Image<Gray, byte> binaryImage, Image<Gray, byte> grayImage)
        {
            Image<Gray,byte> cmprStrctImage = binaryImage.Clone();
            // CountNonZero counts the 255 (paper) pixels of the mask, so blackPixelsCount holds
            // the bright count and whitePixelsCount the dark count. The mask is inverted unless
            // the dark count is below two thirds of the bright count. For example, 1,000,000
            // pixels with 800,000 bright gives 200,000 dark, which is below 533,333, so there is
            // no inversion.
            int blackPixelsCount = CvInvoke.CountNonZero(cmprStrctImage);
            int imageArea = binaryImage.Width * binaryImage.Height;
            int whitePixelsCount = imageArea - blackPixelsCount;
            bool blackStructure = whitePixelsCount < (2 * blackPixelsCount / 3);
            if (!blackStructure)
            {
                var uninvertedImage = cmprStrctImage;
                // Not returns a new image, so the old reference is kept only long enough to
                // dispose it.
                cmprStrctImage = cmprStrctImage.Not();
                uninvertedImage.Dispose();
            }

            // The sizes and tolerance are fractions of the shorter image side, and the brightness
            // is a 0–255 mean gray level.
            double brightness = 128.0;
            double minSize = 0.006;
            double maxSize = 0.035;
            double tolerance = 0.05;

            // Find squares and filter by alignment using the smaller dimension
            List<Point> rawPoints = FindSquareRefPoints(cmprStrctImage, grayImage, brightness, minSize, maxSize, tolerance);

            // Returns Rectangle.Empty when fewer than three squares survive, and the caller treats
            // that as having no reference rectangle.
            Rectangle enclosingRect = GetEnclosingRectFromPoints(rawPoints);
            
            cmprStrctImage.Dispose();

            return (enclosingRect, rawPoints);
        }

        /// <summary>
        /// Finds dark, solid, roughly square shapes near the top or bottom of the page and returns
        /// their centres. A contour passes, in order, an area check, a four-vertex polygon fit, a
        /// size check, a position band, an aspect check, a solidity check, a convexity check and a
        /// dark-fill check. Squares with no partner aligned in X or Y are then dropped.
        /// </summary>
        private static List<Point> FindSquareRefPoints(
            Image<Gray, byte> binaryImage,
            Image<Gray, byte> originalGray,  // Original grayscale for brightness check
            double minBrightness,//128
            double minSize,  //0.006
            double maxSize,  //0.035
            double reference_tolerance )  //0.05
        {
            using var contours = new VectorOfVectorOfPoint();
            using var hierarchy = new Mat();

            // With Ccomp the contours include the boundaries of holes as well as outer boundaries,
            // so dark squares inside paper regions are also found.
            CvInvoke.FindContours(binaryImage, contours, hierarchy, RetrType.Ccomp, ChainApproxMethod.ChainApproxSimple);

            int imageWidth = binaryImage.Width;
            int imageHeight = binaryImage.Height;
            int imageShorterSide = Math.Min(imageWidth,imageHeight);
            // For a 2000x3000 image the shorter side is 2000, giving sides from 12 to 70 pixels
            // and a tolerance of 100 pixels.
            minSize = minSize * imageShorterSide;
            maxSize = maxSize * imageShorterSide;
            double tolerance = reference_tolerance * imageShorterSide;

            // Search bands at the top and the bottom of the page (one fifth of the height each)
            int searchHeight = imageHeight  / 5;
            int searchRectTop = 4 * imageHeight / 5;

            List<Point> squarePoints = new List<Point>();
            // Records only the size of the last accepted square, and it is used only in the
            // summary log.
            Size refRectSize = new Size();

            DebugWriteLine($"[FindSquareRefPoints]: Searching {contours.Size} contours, size range: {minSize:F1} to {maxSize:F1} pixels", true);

            for (int i = 0; i < contours.Size; i++)
            {
                using VectorOfPoint contour = contours[i];

                // Check contour area
                double area = CvInvoke.ContourArea(contour);

                // Filter by area 
                if (area < minSize * minSize * 0.5 ||
                    area > maxSize * maxSize * 1.5)
                {
                    continue;
                }

                // Approximate polygon with stricter epsilon
                using VectorOfPoint approx = new VectorOfPoint();
                // Epsilon is 5% of the perimeter. A square of side 40 has a perimeter of 160,
                // which gives an epsilon of 8, so slightly rounded corners still collapse to four
                // vertices.
                double epsilon = CvInvoke.ArcLength(contour, true) * 0.05;
                CvInvoke.ApproxPolyDP(contour, approx, epsilon, true);

                // Must have exactly 4 vertices
                if (approx.Size != 4) continue;

                // Get bounding rect
                Rectangle rect = CvInvoke.BoundingRectangle(approx);

                // Ensure rect is valid
                if (rect.Width <= 0 || rect.Height <= 0) continue;

                // Filter by size using pixel dimensions
                if (rect.Width >= minSize && rect.Width <= maxSize &&
                    rect.Height >= minSize && rect.Height <= maxSize)
                {
                    // Additional filter: reference squares should be near top or bottom of page
                    // Not in the middle (to avoid text elements)
  
                    if (rect.Y > searchHeight && rect.Y < searchRectTop) continue;

                    // Check aspect ratio (should be roughly square)
                    double aspectRatio = (double)rect.Width / rect.Height;
                    // The width must be within 20% of the height, for example 40x48 (0.83) passes
                    // and 40x52 (0.77) fails.
                    if (aspectRatio < 0.8 || aspectRatio > 1.2) continue;

                    // Check solidity: contour area vs bounding rect area
                    // Reference squares should be fairly solid (not noisy scribbles)
                    double rectArea = rect.Width * rect.Height;
                    // A filled square that lines up with the axes scores close to 1. A square
                    // rotated 45 degrees fills only half of its bounding box and is rejected.
                    double solidity = area / rectArea;
                    if (solidity < 0.75)
                    {
                        DebugWriteLine($"[FindSquareRefPoint]: Rejected contour {i}: low fill ratio {solidity:F2}", true);
                        continue;
                    }

                    // Reference squares should be convex-ish shapes
                    if (!CvInvoke.IsContourConvex(approx))
                    {
                        DebugWriteLine($"[FindSquareRefPoint]: Rejected contour {i}: not convex", true);
                        continue;
                    }

                    // Check brightness in original grayscale image
                    // Reference squares should be dark (black fill)
                    using Image<Gray, byte> roiGray = originalGray.GetSubRect(rect);
                    double roiBrightness = roiGray.GetAverage().Intensity;

                    // The average is taken on the original grayscale image, not the mask, so only
                    // marks with a mean below 128 continue.
                    if (roiBrightness < minBrightness)
                    {
                        // Check that it's consistent (uniform brightness) throughout the ROI
                        Gray avgIntensity = new Gray();
                        MCvScalar stdDev = new MCvScalar();
                        using Image<Gray, byte> roi = originalGray.GetSubRect(rect);
                        roi.AvgSdv(out avgIntensity, out stdDev);

                        // Low std dev means uniform brightness - reference square should be uniform
                        double uniformityThreshold = 140;
                        if (stdDev.V0 > uniformityThreshold)
                        {
                            DebugWriteLine($"[FindSquareRefPoint]: Rejected contour {i}: high variance {stdDev.V0:F1}", true);
                            continue; // Skip squares with high variance (not uniform)
                        }
                        else
                        {
                            // The stored centre uses integer division of the bounding box, so it
                            // is rounded toward the top-left.
                            squarePoints.Add(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
                            refRectSize = new Size(rect.Width, rect.Height);
                            DebugWriteLine($"[FindSquareRefPoint]:  Found valid square {squarePoints.Count}: center=({rect.X + rect.Width / 2},{rect.Y + rect.Height / 2}) size={rect.Width}x{rect.Height} brightness={roiBrightness:F1}", true);
                        }
                    }
                }
            }

            // Filter references with no other reference aligned to them horizontally or vertically.
            List<Point> refsAlignedData = squarePoints.Where(p1 =>
                squarePoints.Any(p2 => !p2.Equals(p1) && Math.Abs(p1.X - p2.X) <= tolerance) ||
                squarePoints.Any(p2 => !p2.Equals(p1) && Math.Abs(p1.Y - p2.Y) <= tolerance)
            ).ToList();

            DebugWriteLine($"[FindSquareRefPoints]: Found {squarePoints.Count} candidate squares, "
                + $"{refsAlignedData.Count} passed alignment filter. Size: W={refRectSize.Width}, H={refRectSize.Height}", false
            );
            return refsAlignedData;
        }

        /// <summary>
        /// Returns a sorted copy by Euclidean distance from (0,0), nearest first, and leaves the
        /// input list unchanged.
        /// </summary>
        private static List<Point> SortPointsByDistance(List<Point> points)
        {
            // Sort by distance from origin (0, 0)
            List<Point> sortedPoints = new List<Point>(points);
            sortedPoints.Sort((a, b) =>
            {
                double distA = Math.Sqrt(Math.Pow(a.X, 2) + Math.Pow(a.Y, 2));
                double distB = Math.Sqrt(Math.Pow(b.X, 2) + Math.Pow(b.Y, 2));

                if (distA < distB) return -1;
                else if (distA > distB) return 1;
                else return 0;
            });

            return sortedPoints;
        }

        /// <summary>
        /// Returns the axis-aligned box through the extreme point coordinates, or Empty for null
        /// input or fewer than three points. For example, (100,150), (1900,160) and (120,2850) give
        /// X=100, Y=150, width 1800 and height 2700.
        /// </summary>
        private static Rectangle GetEnclosingRectFromPoints(List<Point> points)
        {
            if (points == null || points.Count < 3)
            {
                // Not enough points to form a polygon
                return Rectangle.Empty;
            }

            // Find min/max coordinates
            int minX = points.Min(p => p.X);
            int minY = points.Min(p => p.Y);
            int maxX = points.Max(p => p.X);
            int maxY = points.Max(p => p.Y);

            // Calculate width and height
            int width = maxX - minX;
            int height = maxY - minY;

            // Return enclosing rectangle
            return new Rectangle(minX, minY, width, height);
        }

        /// <summary>
        /// Draws the crop result on a clone of the image so it can be inspected; the input is left
        /// untouched. Green marks the crop rectangle with corner markers, cyan the crop with the
        /// scaled borders removed again, magenta the rectangle spanned by the reference squares,
        /// and red small boxes at each square centre. A text block with the numbers is drawn at the
        /// top left. MCvScalar colours here are in Blue-Green-Red order.
        /// </summary>
        internal static Image<Bgr, byte> CropSizeDebug(Image<Bgr, byte> image, int dpi = 200, int edgeTolerance = 20, int noiseFilterSize = 3, int horizontalBorderPixels = 30, int verticalBorderPixels = 30)
        {
            (Rectangle rect, List<Point> refPoints) = GetSimpleCropSizeAfterDeskew(image, dpi, edgeTolerance, noiseFilterSize, horizontalBorderPixels, verticalBorderPixels);
            Rectangle minRectToCrop = GetEnclosingRectFromPoints(refPoints);

            Image<Bgr, byte> outputImage = image.Clone();

            float scaleFactor = dpi / 200.0f;
            // Uses the same scaling as the crop routine, so removing these amounts from each side
            // undoes the outward borders it added to the block-based box. When the reference
            // rectangle widened the crop, the result is still shifted by the same amounts.
            int scaledHBorderPixels = (int)(horizontalBorderPixels * scaleFactor);
            int scaledVBorderPixels = (int)(verticalBorderPixels * scaleFactor);

            Rectangle trueCropRect = new Rectangle(
                        rect.X + scaledHBorderPixels,
                        rect.Y + scaledVBorderPixels,
                        Math.Max(1, rect.Width - (2 * scaledHBorderPixels)),
                        Math.Max(1, rect.Height - (2 * scaledVBorderPixels))
            );

            // Ensure crop rectangle stays within image bounds
            trueCropRect.Intersect(new Rectangle(0, 0, image.Width, image.Height));
            if (!trueCropRect.IsEmpty)
            {
                CvInvoke.Rectangle(
                    outputImage,
                    trueCropRect,
                    new MCvScalar(255, 255, 0),  // Cyan
                    2,
                    LineType.EightConnected);
            }
            if (!minRectToCrop.IsEmpty)
            {
                CvInvoke.Rectangle(
                    outputImage,
                    minRectToCrop,
                    new MCvScalar(255, 0, 255),  // Magenta
                    2,
                    LineType.EightConnected);
            }

            if (refPoints.Count > 0)
            {
                for (int i = 0; i < (refPoints.Count); i++)
                {
                    // The 20x20 box starts at the centre point, so it extends to the right of and
                    // below the actual centre.
                    Rectangle rect2 = new Rectangle(refPoints[i].X, refPoints[i].Y, 20, 20);
                    CvInvoke.Rectangle(
                        outputImage,
                        rect2,
                        new MCvScalar(0, 0, 255),
                        3,
                        LineType.EightConnected);
                }
            }

            // Main crop rectangle in green (thicker)
            CvInvoke.Rectangle(
                outputImage,
                rect,
                new MCvScalar(0, 255, 0),  // Green
                4,
                LineType.EightConnected);


            // Draw info text to help debugging
            string[] infoLines = new string[]
            {
                $"Crop: {rect.Width}x{rect.Height}",
                $"Position: ({rect.X}, {rect.Y})",
                $"DPI: {dpi} (scale: {scaleFactor:F2})",
                $"Borders: H={scaledHBorderPixels}px V={scaledVBorderPixels}px"
            };

            // yOffset is the text baseline position. Each line advances by its measured height
            // plus its baseline plus 12 pixels of spacing, so lines never overlap whatever their
            // size.
            int yOffset = 30;
            foreach (string line in infoLines)
            {
                Point textPoint = new Point(10, yOffset);
                int baseline = 0;
                Size textSize = CvInvoke.GetTextSize(line, FontFace.HersheySimplex, 0.6, 2, ref baseline);

                // Draw background rectangle for text
                CvInvoke.Rectangle(
                    outputImage,
                    new Rectangle(
                        textPoint.X - 5,
                        textPoint.Y - textSize.Height - 5,
                        textSize.Width + 10,
                        textSize.Height + baseline + 10),
                    new MCvScalar(0, 0, 0),  // Black background
                    -1,  // Filled
                    LineType.EightConnected);

                // Draw text in cyan
                CvInvoke.PutText(
                    outputImage,
                    line,
                    textPoint,
                    FontFace.HersheySimplex,
                    0.6,
                    new MCvScalar(255, 255, 0),  // Cyan
                    2,  // Thickness
                    LineType.EightConnected,
                    false);

                yOffset += textSize.Height + baseline + 12;
            }

            // Also draw corner markers to make it easier to see
            int markerSize = Math.Max(20, (int)(scaleFactor * 20));
            MCvScalar markerColor = new MCvScalar(0, 255, 0);  // Green

            // Top-left corner
            CvInvoke.Line(outputImage, new Point(rect.Left, rect.Top),
                         new Point(rect.Left + markerSize, rect.Top), markerColor, 3);
            CvInvoke.Line(outputImage, new Point(rect.Left, rect.Top),
                         new Point(rect.Left, rect.Top + markerSize), markerColor, 3);

            // Top-right corner
            CvInvoke.Line(outputImage, new Point(rect.Right, rect.Top),
                         new Point(rect.Right - markerSize, rect.Top), markerColor, 3);
            CvInvoke.Line(outputImage, new Point(rect.Right, rect.Top),
                         new Point(rect.Right, rect.Top + markerSize), markerColor, 3);

            // Bottom-left corner
            CvInvoke.Line(outputImage, new Point(rect.Left, rect.Bottom),
                         new Point(rect.Left + markerSize, rect.Bottom), markerColor, 3);
            CvInvoke.Line(outputImage, new Point(rect.Left, rect.Bottom),
                         new Point(rect.Left, rect.Bottom - markerSize), markerColor, 3);

            // Bottom-right corner
            CvInvoke.Line(outputImage, new Point(rect.Right, rect.Bottom),
                         new Point(rect.Right - markerSize, rect.Bottom), markerColor, 3);
            CvInvoke.Line(outputImage, new Point(rect.Right, rect.Bottom),
                         new Point(rect.Right, rect.Bottom - markerSize), markerColor, 3);

            return outputImage;
        }

        /// <summary>
        /// Applies a morphological opening (erosion followed by dilation) in place, which removes
        /// bright features smaller than blockSize while mostly keeping larger shapes. The same
        /// instance is returned after it has been modified. Reflected borders stop the image edges
        /// from being treated as a dark frame.
        /// </summary>
        internal static Image<Bgr, byte> RemoveWhiteSpecks(Image<Bgr, byte> cvImage, Size blockSize)
        {
            var structuringElement = CvInvoke.GetStructuringElement(MorphShapes.Rectangle, blockSize, new Point(-1, -1));
            cvImage._MorphologyEx(MorphOp.Open, structuringElement, new Point(-1, -1), 1, BorderType.Reflect, new MCvScalar(255));
            structuringElement.Dispose();

            return cvImage;
        }

        /// <summary>
        /// Estimates page skew in degrees from near-horizontal line segments. Canny edges go into a
        /// probabilistic Hough transform. Only segments within 15 degrees of horizontal and of
        /// plausible length are kept. Outliers beyond three median absolute deviations are
        /// discarded, and the rest are averaged, weighted by length. The result is negated and
        /// returned; 0 is returned when no line qualifies.
        /// </summary>
        internal static double GetSkewAngle(Image<Bgr, byte> cvImage)
        {
            Image<Gray, byte> grayImage = cvImage.Convert<Gray, byte>();

            // Compute adaptive Canny thresholds from image statistics
            Gray avgIntensity = new Gray();
            MCvScalar stdDev = new MCvScalar();
            grayImage.AvgSdv(out avgIntensity, out stdDev);

            // The thresholds follow the mean gray level, with floors. A mean of 200 gives 132 and
            // 266, while a dark image with a mean of 60 uses the floors of 50 and 100.
            double cannyLow = Math.Max(50, avgIntensity.Intensity * 0.66);
            double cannyHigh = Math.Max(100, avgIntensity.Intensity * 1.33);
            var cannyEdges = grayImage.Canny(cannyLow, cannyHigh);

            // Dynamic line length limits based on image diagonal
            double imageDiag = Math.Sqrt(cvImage.Width * cvImage.Width + cvImage.Height * cvImage.Height);

            double rho = 1;
            double theta = Math.PI / 180 / 2;   // .5 degree resolution
            int threshold = 40;
            double houghMinLineLength = 50;
            // For a 1700x2200 page the diagonal is about 2780, so segments shorter than about 139
            // or longer than about 2224 pixels are ignored.
            double minLineLength = Math.Max(50, imageDiag * 0.05);
            double maxLineLength = imageDiag * 0.8;
            double gap = 10;

            // Hough already drops segments under 50 pixels. The larger, size-dependent limit is
            // applied afterwards in the loop. Index 0 selects the result for the single gray
            // channel.
            var lineSegments = cannyEdges.HoughLinesBinary(
                rho, theta,
                threshold, houghMinLineLength, gap
                )[0];
            grayImage.Dispose();
            cannyEdges.Dispose();

            // Collect weighted angles (weighted by line length)
            var weightedAngles = new List<WeightedAngle>();

            foreach (var lineSeg in lineSegments)
            {
                double dx = lineSeg.P2.X - lineSeg.P1.X;
                double dy = lineSeg.P2.Y - lineSeg.P1.Y;
                double angle = Math.Atan2(dy, dx);
                double lineLength = Math.Sqrt(dy * dy + dx * dx);

                double angleDegMid = Math.Abs(angle * 180.0 / Math.PI);
                // Atan2 gives angles in the range -180 to 180 degrees, so segments near 0 or near
                // plus or minus 180 degrees are the near-horizontal ones that are kept.
                if ((angleDegMid > 15) && (angleDegMid < 165.0)) continue;
                
                // Folds segments drawn right-to-left onto the same range as left-to-right ones.
                // For example, 170 degrees becomes -10 and -175 becomes 5, so the same line counts
                // the same either way.
                if (angleDegMid > 90) angle = angle > 0 ? angle - Math.PI : angle + Math.PI;
                 
                // Reject short lines (noise) and extremely long ones (probably artifacts)
                if (lineLength < minLineLength || lineLength > maxLineLength) continue;

                // Weight by line length
                double weight = lineLength;
                weightedAngles.Add(new WeightedAngle { Angle = angle, Weight = weight });
            }

            if (weightedAngles.Count == 0) return 0;

            // Sort by angle to enable percentile-based outlier rejection
            weightedAngles.Sort((a, b) => a.Angle.CompareTo(b.Angle));

            // Compute median angle first
            double medianAngle = weightedAngles[weightedAngles.Count / 2].Angle;

            // Compute adaptive threshold: 3x the median absolute deviation from median
            var deviations = new List<double>();
            foreach (var wa in weightedAngles)
            {
                deviations.Add(Math.Abs(wa.Angle - medianAngle));
            }
            deviations.Sort();
            double mad = deviations[deviations.Count / 2];
            // The cut-off is at least 0.05 radians (about 2.9 degrees), so a set of nearly
            // identical angles with a MAD close to 0 does not reject everything.
            double threshHoldMad = Math.Max(0.05, 3.0 * mad);

            // Filter angles to robust range (keep outliers rejected)
            var robustAngles = new List<WeightedAngle>();
            foreach (var wa in weightedAngles)
            {
                if (Math.Abs(wa.Angle - medianAngle) <= threshHoldMad)
                {
                    robustAngles.Add(wa);
                }
            }

            // Compute weighted average of robust angles
            double weightedSum = 0;
            double totalWeight = 0;
            foreach (var wa in robustAngles)
            {
                weightedSum += wa.Angle * wa.Weight;
                totalWeight += wa.Weight;
            }

            double avgAngle = totalWeight > 0 ? weightedSum / totalWeight : 0;

            // Convert from radians to degrees and flip sign
            avgAngle = -avgAngle * 180.0 / Math.PI;

            // Sanity checking: reject unrealistic angles
            if (Math.Abs(avgAngle) > 45) return 0;  // Too extreme, likely a detection error

            return avgAngle;
        }

        private enum EdgeSide : int { Top = 0, Bottom = 1, Left = 2, Right = 3 }

        /// <summary>
        /// Pairs a segment angle in radians with its length, which is used as its weight in the
        /// average.
        /// </summary>
        private struct WeightedAngle
        {
            public double Angle;
            public double Weight;
        }

        /// <summary>
        /// Paints dark strips along each page edge with the estimated background colour, in place.
        /// Each edge is measured separately with a darkness cut-off of 60, and only edges whose
        /// strip is reported as narrow are filled. The fill covers the full length of the edge. Its
        /// depth is the measured thickness plus a scaled padding.
        /// </summary>
        internal static void ReplaceBlackEdges_BorderFillStrip(Image<Bgr, byte> image, int dpi, int maxBorder)
        {
            var bg = FindBackgroundColor(image);
            float scaleFactor = dpi / 200.0f;
            // At 300 dpi this gives 30 samples per edge, a padding of 7 pixels, and maxBorder
            // scaled by 1.5.
            int maxSamples = (int)(20 * scaleFactor);

            maxBorder = (int)(maxBorder * scaleFactor);

            // Detect which edges have strips
            var (topL, isTopNarrow) = MeasureBlackEdgeThickness(image, EdgeSide.Top, maxSamples, maxBorder, 60);
            var (bottomL, isBottomNarrow) = MeasureBlackEdgeThickness(image, EdgeSide.Bottom, maxSamples, maxBorder, 60);
            var (leftL, isLeftNarrow) = MeasureBlackEdgeThickness(image, EdgeSide.Left, maxSamples, maxBorder, 60);
            var (rightL, isRightNarrow) = MeasureBlackEdgeThickness(image, EdgeSide.Right, maxSamples, maxBorder, 60);


            DebugWriteLine($"[ReplaceBlackEdges_BorderFillStrip]: TopThickness={topL}, Bottom={bottomL}, left={leftL}, Right={rightL}", false);
            DebugWriteLine($"[ReplaceBlackEdges_BorderFillStrip]: isTopNarrow={isTopNarrow}, isBottomNarrow={isBottomNarrow}, isleftNarrow={isLeftNarrow}, isRightNarrow={isRightNarrow}", false);


            int width = image.Width;
            int height = image.Height;

            // With false, every pixel in the strip is replaced. With true, only pixels whose mean
            // brightness is 60 or less are replaced, so lighter content in the strip is kept.
            bool useBgColor = false; // true to only fill dark pixels, false to fill the whole strip
            int edgePadding = (int)(5 * scaleFactor);           // extra pixels to fill beyond strip boundary

            // Fill top edge
            if (isTopNarrow)
            {
                for (int y = 0; y < topL + edgePadding; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (useBgColor)
                        {
                            // Check if pixel is dark and fill with background
                            Bgr pixel = image[y, x];
                            double brightness = MeanBrightness(pixel);
                            if (brightness <= 60) image[y, x] = bg;
                        }
                        else
                            image[y, x] = bg;
                    }
                }
            }

            // Fill bottom edge
            if (isBottomNarrow)
            {
                // The bottom and right loops start at the dimension minus the thickness and
                // padding. For a height of 2200 with thickness 14 and padding 5, rows 2181 to 2199
                // are filled.
                for (int y = height - bottomL - edgePadding; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (useBgColor)
                        {
                            Bgr pixel = image[y, x];
                            double brightness = MeanBrightness(pixel);
                            if (brightness <= 60) image[y, x] = bg;
                        }
                        else
                            image[y, x] = bg;
                    }
                }
            }

            // Fill left edge
            if (isLeftNarrow)
            {
                for (int x = 0; x < leftL + edgePadding; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        if (useBgColor)
                        {
                            Bgr pixel = image[y, x];
                            double brightness = MeanBrightness(pixel);
                            if (brightness <= 60) image[y, x] = bg;
                        }
                        else
                            image[y, x] = bg;
                    }
                }
            }

            // Fill right edge
            if (isRightNarrow)
            {
                for (int x = width - rightL - edgePadding; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        if (useBgColor)
                        {
                            Bgr pixel = image[y, x];
                            double brightness = MeanBrightness(pixel);
                            if (brightness <= 60) image[y, x] = bg;
                        }
                        else
                            image[y, x] = bg;
                    }
                }
            }

        }

        /// <summary>
        /// get the closing kernel
        /// </summary>
        private static Mat GetClosingKernel(int kernelSize)
        {
            if (!m_closingKernelCache.TryGetValue(kernelSize, out Mat kernel))
            {
                kernel = CvInvoke.GetStructuringElement(MorphShapes.Rectangle, new Size(kernelSize, kernelSize), new Point(-1, -1));
                m_closingKernelCache[kernelSize] = kernel;
            }

            return kernel;
        }

        /// <summary>
        /// The weights sum to 1, so the result stays within 0–255. Pure red gives about 76,
        /// compared with 85 from MeanBrightness.
        /// </summary>
        private static double PerceivedBrightness(Bgr pixel)
        {
            // ITU-R BT.601 luminance converion.
            return 0.299 * pixel.Red + 0.587 * pixel.Green + 0.114 * pixel.Blue;
        }

        /// <summary>
        /// Used for the black-strip checks, where every channel counts equally. A value of
        /// (255,0,0) gives 85.
        /// </summary>
        private static double MeanBrightness(Bgr pixel)
        {
            // Fast approximation: mean of R,G,B.
            return (pixel.Red + pixel.Green + pixel.Blue) / 3.0;
        }

        /// <summary>
        /// Computes the thickness (in pixels) of a black strip on the specified edge and whether it is a narrow strip.
        /// </summary>
        private static (int,bool) MeasureBlackEdgeThickness(Image<Bgr, byte> image, EdgeSide edge, int maxSamples = 10, int borderMax = int.MaxValue, int blackThreshold = 50)
        {

            if (image == null) return (0, false);

            int width = image.Width;
            int height = image.Height;

            int sum = 0;
            int sampleCount = 0;
            // The cap never exceeds half of the dimension across the edge, so opposite strips
            // cannot together cover more than the whole image.
            borderMax = Math.Min(borderMax, ((edge == EdgeSide.Left || edge == EdgeSide.Right) ? (width / 2) : (height / 2) ));
            int searchableSize = ((edge == EdgeSide.Left || edge == EdgeSide.Right) ? height : width);
            int step = Math.Max(1, searchableSize / (maxSamples + 2));

            int minThickness = int.MaxValue;
            int maxThickness = 0;
            int[] arrThicknesses = new int[maxSamples];

            for (int sInd = 2 * step; sInd < searchableSize - step && sampleCount < maxSamples; sInd += step)
            {
                arrThicknesses[sampleCount] = SampleThickness(sInd);
                minThickness = Math.Min(minThickness, arrThicknesses[sampleCount]);
                maxThickness = Math.Max(maxThickness, arrThicknesses[sampleCount]);
                sum += arrThicknesses[sampleCount];
                sampleCount++;
            }

            // If no samples were taken, these double divisions give NaN instead of throwing, and
            // that case is returned as (0, false) further down.
            double meanThickness = (double)sum / sampleCount;

            // calculate standard deviation
            double median = (minThickness + maxThickness) / 2;
            double variance = 0;
            for (int i = 0; i < sampleCount; i++)
            {
                double v = arrThicknesses[i];
                variance += Math.Pow(v - meanThickness, 2);
            }
            double sdev = Math.Sqrt(variance / sampleCount);

            // For consistent strips (low deviation), return max instead of mean to be more permissive
            double returnVal;
            returnVal = meanThickness;
            // A standard deviation below 8 means an even strip, so the largest sample is used to
            // cover its full depth.
            if (sdev < 8)
                returnVal = Math.Max(meanThickness, maxThickness);

            if (borderMax > 0) returnVal = Math.Min(returnVal, borderMax);

            // Heuristic detection: mean thickness between 0.5 pixels and 5% of page width/height
            bool isNarrowStrip = meanThickness >= 0.5 && meanThickness <= 0.05 * searchableSize;


            DebugWriteLine(
                $"[MeasureBlackEdge]: Mean Thickness = {meanThickness}, StdDev = {sdev}, Median = {median}, isNarrowStrip = {isNarrowStrip}, Max thickness ={maxThickness}, Minimun thickness = {minThickness}, step = {step} ",
                true);

            if (sampleCount == 0) return (0, false);

            // Rounds half away from zero and adds one pixel, so 12.5 becomes 14.
            return ((int)(Math.Round(returnVal, MidpointRounding.AwayFromZero)) + 1, isNarrowStrip);

            // Scans inward from the edge at the given row or column and counts until the first
            // pixel brighter than blackThreshold. The scan is not limited by borderMax, so a line
            // that is dark all the way returns the full dimension.
            int SampleThickness(int primaryCoord)
            {
                int t = 0;
                switch (edge)
                {
                    case EdgeSide.Top:
                        // scan downward from y = 0 while brightness <= threshold
                        for (int y = 0; y < height; y++)
                        {
                            Bgr pix = image[y, primaryCoord];
                            int brightness = (int)MeanBrightness(pix);
                            if (brightness <= blackThreshold) t++;
                            else break;
                        }
                        break;

                    case EdgeSide.Bottom:
                        // scan upward from bottom while brightness <= threshold
                        for (int y = height - 1; y >= 0; y--)
                        {
                            Bgr pix = image[y, primaryCoord];
                            int brightness = (int)MeanBrightness(pix);
                            if (brightness <= blackThreshold) t++;
                            else break;
                        }
                        break;

                    case EdgeSide.Left:
                        // scan from x = 0 while brightness <= threshold
                        for (int x = 0; x < width; x++)
                        {
                            Bgr pix = image[primaryCoord, x];
                            int brightness = (int)MeanBrightness(pix);
                            if (brightness <= blackThreshold)
                                t++;
                            else
                            {
                                break;
                            }
                                
                        }
                        break;

                    case EdgeSide.Right:
                        // scan from right edge leftwards while brightness <= threshold
                        for (int x = width - 1; x >= 0; x--)
                        {
                            Bgr pix = image[primaryCoord, x];
                            int brightness = (int)MeanBrightness(pix);
                            if (brightness <= blackThreshold) t++;
                            else break;
                        }
                        break;
                }
                return t;
            }
        }
        /// <summary>
        /// Averages the bright pixels in four bands along the edges, each 5% deep. For a 1700x2200
        /// page the bands are 85 columns and 110 rows. Pixels are sampled every 4th row and column.
        /// Only pixels with a perceived brightness of at least 180 are counted, so dark strips and
        /// marks do not lower the average.
        /// </summary>
        private static Bgr FindBackgroundColor(Image<Bgr, byte> image)
        {
            int width = image.Width;
            int height = image.Height;

            // ignore this much margin when sampling top/bottom; 5% of size here
            int horizontalMargin = Math.Max(1, width / 20);
            int verticalMargin = Math.Max(1, height / 20);

            int sampleStep = 4;            // sampling stride along rows/cols (tune for speed)
            double bgThreshold = 180.0;    // brightness threshold to accept (0..255)

            double sumR = 0, sumG = 0, sumB = 0;
            int count = 0;

            // top band: y from 0 upto verticalMargin
            for (int y = 0; y < verticalMargin; y += sampleStep)
            {
                for (int x = 0; x < width; x += sampleStep)
                {
                    Bgr pix = image[y, x];
                    double bright = PerceivedBrightness(pix);
                    if (bright >= bgThreshold)
                    {
                        sumR += pix.Red;
                        sumG += pix.Green;
                        sumB += pix.Blue;
                        count++;
                    }
                }
            }

            // bottom band: y from height - verticalMargin to height-1
            for (int y = height - verticalMargin; y < height; y += sampleStep)
            {
                for (int x = 0; x < width; x += sampleStep)
                {
                    Bgr pix = image[y, x];
                    double bright = PerceivedBrightness(pix);
                    if (bright >= bgThreshold)
                    {
                        sumR += pix.Red;
                        sumG += pix.Green;
                        sumB += pix.Blue;
                        count++;
                    }
                }
            }

            // left band: x from 0 upto horizontalMargin, skipping the corners already sampled
            for (int x = 0; x < horizontalMargin; x += sampleStep)
            {
                // The left and right bands skip the rows already covered by the top and bottom
                // bands, so corner pixels are not counted twice.
                for (int y = verticalMargin; y < height - verticalMargin; y += sampleStep)
                {
                    Bgr pix = image[y, x];
                    double bright = PerceivedBrightness(pix);
                    if (bright >= bgThreshold)
                    {
                        sumR += pix.Red;
                        sumG += pix.Green;
                        sumB += pix.Blue;
                        count++;
                    }
                }
            }

            // right band
            for (int x = width - horizontalMargin; x < width; x += sampleStep)
            {
                for (int y = verticalMargin; y < height - verticalMargin; y += sampleStep)
                {
                    Bgr pix = image[y, x];
                    double bright = PerceivedBrightness(pix);
                    if (bright >= bgThreshold)
                    {
                        sumR += pix.Red;
                        sumG += pix.Green;
                        sumB += pix.Blue;
                        count++;
                    }
                }
            }

            if (count == 0)
            {
                // nothing sampled — fallback to white
                DebugWriteLine("[FindBackgroundColor] No bright edge pixels found, defaulting to white", true);
                return new Bgr(255, 255, 255);
            }

            // compute the average and round
            byte avgR = (byte)Math.Round(sumR / count);
            byte avgG = (byte)Math.Round(sumG / count);
            byte avgB = (byte)Math.Round(sumB / count);

            // Bgr takes blue, green and red in that order, so the averages are passed in reverse.
            Bgr avgColor = new Bgr(avgB, avgG, avgR);

            DebugWriteLine($"[FindBackgroundColor] Sampled {count} pixels, average color: R={avgR} G={avgG} B={avgB}", true);

            return avgColor;
        }

        /// <summary>
        /// Returns the decoded text, or an empty string if all attempts fail. The first two
        /// attempts use the bottom and then the top eighth of the page. The last two use a copy
        /// rotated 90 degrees clockwise, whose bottom band covers the original right edge and whose
        /// top band covers the original left edge. FindBarcode disposes every bitmap passed to it.
        /// Its error text is not empty, so a decoder exception also ends the search and that text
        /// is returned.
        /// </summary>
        internal static String SearchForBarcode(ref Image<Bgr, byte> imageCV)
        {
            // initialize variables and values
            System.Drawing.Bitmap imageBitmap = imageCV.ToBitmap();
            // The band is computed from the bitmap's size, which is the same as imageCV's, so it
            // fits the image used for filtering.
            System.Drawing.Rectangle croppedSection = GetCroppedSectionForBarcode(imageBitmap);
            System.Drawing.Bitmap filteredBitmap;
            using (var filtered = FilterForBarcode(imageCV, croppedSection))
                filteredBitmap = filtered.ToBitmap();
            String barCodeValue = "";

            // try find barcode at the bottom
            DebugWriteLine("\n ==> 1st Attempt at trying to find Barcode", true);
            DebugWriteLine("Looking for Barcode at X =" + croppedSection.X.ToString() + " ,Y="+croppedSection.Y.ToString() + " ,Wid = "+croppedSection.Width.ToString() + " ,Ht="+croppedSection.Height.ToString(), true);
            barCodeValue = FindBarcode(filteredBitmap);

            // if found at the bottom it is done, if not, continue...
            if (barCodeValue.Length == 0)
            {
                // try to find barcode at the top
                croppedSection = GetCroppedSectionForBarcode(imageBitmap, true);
                using (var filtered = FilterForBarcode(imageCV, croppedSection))
                    filteredBitmap = filtered.ToBitmap();
                DebugWriteLine(" ==> 2nd Attempt at trying to find Barcode - image Flipped vertically", true);
                DebugWriteLine("Looking for Barcode at X =" + croppedSection.X.ToString() + " ,Y=" + croppedSection.Y.ToString() + " ,Wid = " + croppedSection.Width.ToString() + " ,Ht=" + croppedSection.Height.ToString(), true);
                barCodeValue = FindBarcode(filteredBitmap);

                // if found at the top it is done, if not, continue...
                if (barCodeValue.Length > 0) {
                    DebugWriteLine("Scan Flipped vertically", true);
                }
                else
                {
                    // Create a new image with rotated dimensions
                    Image<Bgr, byte> rotatedImageCV = new Image<Bgr, byte>(imageCV.Height, imageCV.Width);
                    using (var clone = imageCV.Clone())
                        CvInvoke.Rotate(clone, rotatedImageCV, RotateFlags.Rotate90Clockwise); //rotate 90 deg clockwise
                    // The original bitmap is disposed before being replaced, so the final Dispose
                    // below releases only the rotated one.
                    imageBitmap.Dispose();
                     imageBitmap = rotatedImageCV.ToBitmap();
                    DebugWriteLine(" ====> Rotated Width = " + rotatedImageCV.Width.ToString() + " , Height = " + rotatedImageCV.Height.ToString(),true);
                    croppedSection = GetCroppedSectionForBarcode(imageBitmap);
                    using (var filtered = FilterForBarcode(rotatedImageCV, croppedSection))
                        filteredBitmap = filtered.ToBitmap();
                    DebugWriteLine(" ==> 3rd Attempt at trying to find Barcode - image Rotated 90 deg clockwise", true);
                    DebugWriteLine("Looking for Barcode at X =" + croppedSection.X.ToString() + " ,Y=" + croppedSection.Y.ToString() + " ,Wid = " + croppedSection.Width.ToString() + " ,Ht=" + croppedSection.Height.ToString(), true);
                    barCodeValue = FindBarcode(filteredBitmap);

                    // if found now it is done, if not, continue...
                    if (barCodeValue.Length == 0)
                    {
                        croppedSection = GetCroppedSectionForBarcode(imageBitmap, true);
                        using (var filtered = FilterForBarcode(rotatedImageCV, croppedSection))
                            filteredBitmap = filtered.ToBitmap();
                        DebugWriteLine(" ==> 4th Attempt at trying to find Barcode - image Rotated 90 deg anticlockwise ", true);
                        DebugWriteLine("Looking for Barcode at X =" + croppedSection.X.ToString() + " ,Y=" + croppedSection.Y.ToString() + " ,Wid = " + croppedSection.Width.ToString() + " ,Ht=" + croppedSection.Height.ToString(), true);
                        barCodeValue = FindBarcode(filteredBitmap);
                    }
                    rotatedImageCV.Dispose();
                }
            }
            imageBitmap.Dispose();
            DebugWriteLine("", false); 
            return barCodeValue;
        }

        /// <summary>
        /// Decodes a single barcode with ZXing, which tries rotations and a slower, more thorough
        /// search. Returns the text, an empty string when nothing is found, or an "Error reading
        /// barcode" message if decoding throws. The bitmap is always disposed here, so callers must
        /// not use it afterwards.
        /// </summary>
        private static string FindBarcode(System.Drawing.Bitmap bitmap)
        {
            System.Drawing.Point barcodeLocation = new System.Drawing.Point(-1, -1);
            String barCodeValue = "";

            try
            {
                var reader = new BarcodeReader
                {
                    AutoRotate = true,
                    Options = new ZXing.Common.DecodingOptions
                    {
                        TryHarder = true,
                    }
                };
 
                Result result = reader.Decode(bitmap);

                if (result != null)
                {
                    // Only the first result point is read, and only for the log line.
                    barcodeLocation.X = (int)result.ResultPoints[0].X; 
                    barcodeLocation.Y = (int)result.ResultPoints[0].Y;
                    barCodeValue = result.ToString();
                    DebugWriteLine($"Barcode Value: {result.ToString()}, Type: {result.BarcodeFormat.ToString()}  at location: {barcodeLocation.X},{barcodeLocation.Y}", false);
                }
                else
                {
                    DebugWriteLine(" ** Warning: Barcode not found or Barcode Format not allowed", false);
                }
            }
            catch (Exception ex)
            {
                DebugWriteLine(ex.Message, false);
                barCodeValue = "Error reading barcode: " + ex.Message;
            }
            finally
            {
                bitmap.Dispose();
            }
            return barCodeValue;
        }

        /// <summary>
        /// True only when all three channels are at or below the threshold, which is 9 by default.
        /// </summary>
        private static bool IsNearBlack(Bgr pixel, double threshold = 9.0)
        {
            return pixel.Blue <= threshold &&
                   pixel.Green <= threshold &&
                   pixel.Red <= threshold;
        }

        /// <summary>
        /// Scales the image to the 0–1 range, raises each channel to the power gamma and scales
        /// back, so gamma below 1 brightens mid-tones and above 1 darkens them. For example, 64
        /// with gamma 0.5 becomes (64/255)^0.5 × 255, which is about 128.
        /// </summary>
        private static Image<Bgr, byte> AdjustGamma(Image<Bgr, byte> input, double gamma)
        {
            Image<Bgr, byte> output = new Image<Bgr, byte>(input.Width, input.Height);

            // Convert to float image [0,1]
            Image<Bgr, float> fImg = input.Convert<Bgr, float>();
            fImg._Mul(1.0f / 255.0f);

            // Apply gamma correction
            CvInvoke.Pow(fImg, gamma, fImg);

            // Scale back to [0,255]
            fImg._Mul(255.0);
            output = fImg.Convert<Bgr, byte>();

            return output;
        }

        /// <summary>
        /// Returns a full-width band one eighth of the height deep, at the top or the bottom. For a
        /// height of 2200 that is 275 rows, starting at 0 or at 1925.
        /// </summary>
        private static Rectangle GetCroppedSectionForBarcode(Bitmap bitmap, Boolean top = false)
        {
            if (top)
            {
                return new Rectangle(
                                0,
                                 0,
                                 bitmap.Width,
                                 bitmap.Height / 8);
            }
            else
            {
                return new Rectangle(0, 
                                     7 * bitmap.Height / 8,
                                     bitmap.Width, 
                                     bitmap.Height / 8);
            }
        }

        /// <summary>
        /// Crops the band, converts it to gray, blurs it slightly and applies Otsu binarisation.
        /// The result is a new image that the caller owns. If the band goes past the image, the
        /// whole image is converted to gray without blurring or thresholding.
        /// </summary>
        private static Image<Gray, byte> FilterForBarcode(Image<Bgr, byte> imageCV, System.Drawing.Rectangle croppedSection)
        {
            // Ensure cropped section is within image bounds
            if (imageCV.Width < croppedSection.X + croppedSection.Width ||
                imageCV.Height < croppedSection.Y + croppedSection.Height)
            {
                DebugWriteLine("Cropped section exceeds image bounds. Using whole image instead.", false);
                return imageCV.Convert<Gray, byte>();
            }

            // Extract region of interest
            Image<Bgr, byte> region = imageCV.GetSubRect(croppedSection);
            Image<Gray, byte> regionGray = region.Convert<Gray, byte>();
            region.Dispose();

            // Apply noise reduction
            Image<Gray, byte> unblurredGray = regionGray;
            // SmoothGaussian returns a new image, so the unblurred one is kept only long enough to
            // dispose it.
            regionGray = regionGray.SmoothGaussian(3);  // Gaussian blur for noise reduction
            unblurredGray.Dispose();

            // Apply Otsu's binary thresholding
            Image<Gray, byte> thresholded = new Image<Gray, byte>(regionGray.Size);
            // Because the Otsu flag is set, the threshold is computed from the band's histogram
            // and the 128 passed here is ignored.
            CvInvoke.Threshold(regionGray, thresholded, 128, 255, ThresholdType.Otsu);
            regionGray.Dispose();

            return thresholded;
        }
    }
}
