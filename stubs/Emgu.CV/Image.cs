// Replacement for Emgu CV over OpenCvSharp: images, matrices and Bitmap conversion, each call handed on to OpenCvSharp.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Cv = OpenCvSharp;

namespace Emgu.CV
{
    /// <summary>
    /// Anything that holds an OpenCvSharp matrix, so that it can be handed to CvInvoke.
    /// </summary>
    public abstract class CvArray : IDisposable
    {
        internal Cv.Mat CvMat = null!;

        public void Dispose()
        {
            CvMat.Dispose();
        }
    }

    public class Mat : CvArray
    {
        public Mat() : this(new Cv.Mat())
        {
        }

        internal Mat(Cv.Mat mat)
        {
            CvMat = mat;
        }
    }

    /// <summary>
    /// An image of TColor pixels with TDepth (byte or float) channels, rows top first.
    /// </summary>
    public class Image<TColor, TDepth> : CvArray
        where TColor : struct, IColor
        where TDepth : struct
    {
        internal static readonly int Channels = new TColor().Dimension;
        internal static readonly Cv.MatType Type = Cv.MatType.MakeType(typeof(TDepth) == typeof(float) ? Cv.MatType.CV_32F : Cv.MatType.CV_8U, Channels);

        public Image(int width, int height) : this(new Cv.Mat(height, width, Type, Cv.Scalar.All(0)))
        {
        }

        public Image(Size size) : this(size.Width, size.Height)
        {
        }

        internal Image(Cv.Mat mat)
        {
            CvMat = mat;
        }

        public int Width => CvMat.Cols;

        public int Height => CvMat.Rows;

        public Size Size => new Size(Width, Height);

        /// <summary>
        /// A copy of the pixels as [row, column, channel].
        /// </summary>
        public TDepth[,,] Data
        {
            get
            {
                // Each read allocates a new array and copies the pixels into it, so writing to the
                // array leaves the image unchanged; in Emgu CV, Data is the image's own pixel
                // buffer and writes to it change the image.
                var data = new TDepth[Height, Width, Channels];
                var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                try
                {
                    using (var target = Cv.Mat.FromPixelData(Height, Width, Type, handle.AddrOfPinnedObject()))
                        CvMat.CopyTo(target);
                }
                finally
                {
                    handle.Free();
                }
                return data;
            }
        }

        public unsafe TColor this[int row, int column]
        {
            get
            {
                byte* pixel = (byte*)CvMat.Ptr(row, column);
                var values = new double[4];
                for (int c = 0; c < Channels; c++)
                    values[c] = Type.Depth == Cv.MatType.CV_32F ? ((float*)pixel)[c] : pixel[c];
                var color = new TColor();
                color.MCvScalar = new MCvScalar(values[0], values[1], values[2], values[3]);
                return color;
            }
            set
            {
                byte* pixel = (byte*)CvMat.Ptr(row, column);
                var s = value.MCvScalar;
                var values = new[] { s.V0, s.V1, s.V2, s.V3 };
                for (int c = 0; c < Channels; c++)
                {
                    if (Type.Depth == Cv.MatType.CV_32F)
                        ((float*)pixel)[c] = (float)values[c];
                    else
                        pixel[c] = (byte)Math.Max(0, Math.Min(255, Math.Round(values[c])));
                }
            }
        }

        public Image<TColor, TDepth> Clone()
        {
            return new Image<TColor, TDepth>(CvMat.Clone());
        }

        /// <summary>
        /// A view on the same pixels: writing to it writes to this image.
        /// </summary>
        public Image<TColor, TDepth> GetSubRect(Rectangle rect)
        {
            return new Image<TColor, TDepth>(new Cv.Mat(CvMat, new Cv.Rect(rect.X, rect.Y, rect.Width, rect.Height)));
        }

        /// <summary>
        /// Converts colour (BGR and grey) and depth; depth values are kept, not rescaled.
        /// </summary>
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
            where TOtherColor : struct, IColor
            where TOtherDepth : struct
        {
            using (var colour = new Cv.Mat())
            {
                int targetChannels = Image<TOtherColor, TOtherDepth>.Channels;
                if (targetChannels == Channels)
                    CvMat.CopyTo(colour);
                else
                    Cv.Cv2.CvtColor(CvMat, colour, targetChannels == 1 ? Cv.ColorConversionCodes.BGR2GRAY : Cv.ColorConversionCodes.GRAY2BGR);
                var result = new Cv.Mat();
                colour.ConvertTo(result, Image<TOtherColor, TOtherDepth>.Type);
                return new Image<TOtherColor, TOtherDepth>(result);
            }
        }

        /// <summary>
        /// Grey images become 8bpp indexed bitmaps with a grey palette, colour ones 24bpp.
        /// </summary>
        public Bitmap ToBitmap()
        {
            var format = Channels == 1 ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
            var bitmap = new Bitmap(Width, Height, format);
            if (Channels == 1)
            {
                var palette = bitmap.Palette;
                for (int i = 0; i < 256; i++)
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                bitmap.Palette = palette;
            }
            var bits = bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, format);
            try
            {
                using (var target = Cv.Mat.FromPixelData(Height, Width, Cv.MatType.MakeType(Cv.MatType.CV_8U, Channels), bits.Scan0, bits.Stride))
                    CvMat.ConvertTo(target, target.Type());
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
            return bitmap;
        }

        /// <summary>
        /// Turns the picture clockwise by angle degrees about its centre, filling the uncovered
        /// corners with background; crop keeps the original size, otherwise the size grows to hold
        /// the whole turned picture.
        /// </summary>
        public Image<TColor, TDepth> Rotate(double angle, TColor background, bool crop)
        {
            var size = new Cv.Size(Width, Height);
            using (var matrix = Cv.Cv2.GetRotationMatrix2D(new Cv.Point2f(Width / 2f, Height / 2f), -angle, 1))
            {
                if (!crop)
                {
                    double radians = angle * Math.PI / 180;
                    double cos = Math.Abs(Math.Cos(radians)), sin = Math.Abs(Math.Sin(radians));
                    size = new Cv.Size((int)Math.Round(Width * cos + Height * sin), (int)Math.Round(Width * sin + Height * cos));
                    matrix.Set(0, 2, matrix.At<double>(0, 2) + (size.Width - Width) / 2.0);
                    matrix.Set(1, 2, matrix.At<double>(1, 2) + (size.Height - Height) / 2.0);
                }
                var result = new Cv.Mat();
                Cv.Cv2.WarpAffine(CvMat, result, matrix, size, Cv.InterpolationFlags.Linear, Cv.BorderTypes.Constant, background.MCvScalar.ToScalar());
                return new Image<TColor, TDepth>(result);
            }
        }

        public Image<TColor, TDepth> ThresholdBinary(TColor threshold, TColor maxValue)
        {
            var result = new Cv.Mat();
            // Only the first value of threshold and of maxValue is used, for every channel; Emgu
            // CV thresholds each channel with its own value, so the two agree for Gray but not for
            // a Bgr threshold whose channels differ.
            Cv.Cv2.Threshold(CvMat, result, threshold.MCvScalar.V0, maxValue.MCvScalar.V0, Cv.ThresholdTypes.Binary);
            return new Image<TColor, TDepth>(result);
        }

        public Image<TColor, TDepth> Not()
        {
            var result = new Cv.Mat();
            Cv.Cv2.BitwiseNot(CvMat, result);
            return new Image<TColor, TDepth>(result);
        }

        public Image<Gray, byte> Canny(double threshold, double thresholdLinking)
        {
            var result = new Cv.Mat();
            Cv.Cv2.Canny(CvMat, result, threshold, thresholdLinking);
            return new Image<Gray, byte>(result);
        }

        /// <summary>
        /// Probabilistic Hough transform of a binary image: one array of segments per channel.
        /// </summary>
        public LineSegment2D[][] HoughLinesBinary(double rhoResolution, double thetaResolution, int threshold, double minLineWidth, double gapBetweenLines)
        {
            var segments = Cv.Cv2.HoughLinesP(CvMat, rhoResolution, thetaResolution, threshold, minLineWidth, gapBetweenLines);
            // The outer array always has one entry, which matches Emgu CV only for a
            // single-channel image, where it gives one array per channel; OpenCV's HoughLinesP
            // itself accepts only an 8-bit single-channel image.
            return new[] { segments.Select(s => new LineSegment2D(new Point(s.P1.X, s.P1.Y), new Point(s.P2.X, s.P2.Y))).ToArray() };
        }

        public Image<TColor, TDepth> SmoothGaussian(int kernelSize)
        {
            var result = new Cv.Mat();
            Cv.Cv2.GaussianBlur(CvMat, result, new Cv.Size(kernelSize, kernelSize), 0);
            return new Image<TColor, TDepth>(result);
        }

        public void AvgSdv(out TColor average, out MCvScalar sdv)
        {
            Cv.Cv2.MeanStdDev(CvMat, out var mean, out var deviation);
            average = new TColor();
            average.MCvScalar = MCvScalar.FromScalar(mean);
            sdv = MCvScalar.FromScalar(deviation);
        }

        public TColor GetAverage()
        {
            var average = new TColor();
            average.MCvScalar = MCvScalar.FromScalar(Cv.Cv2.Mean(CvMat));
            return average;
        }

        /// <summary>
        /// Morphology in place.
        /// </summary>
        public void _MorphologyEx(MorphOp operation, Mat kernel, Point anchor, int iterations, BorderType borderType, MCvScalar borderValue)
        {
            Cv.Cv2.MorphologyEx(CvMat, CvMat, (Cv.MorphTypes)operation, kernel.CvMat, new Cv.Point(anchor.X, anchor.Y), iterations, (Cv.BorderTypes)borderType, borderValue.ToScalar());
        }

        /// <summary>
        /// Multiplies every channel value by scale, in place.
        /// </summary>
        public void _Mul(double scale)
        {
            CvMat.ConvertTo(CvMat, Type, scale);
        }
    }

    public static class BitmapExtension
    {
        /// <summary>
        /// Reads 1 and 8 bpp indexed bitmaps through their palette, other formats as 24bpp colour.
        /// </summary>
        public static unsafe Image<TColor, TDepth> ToImage<TColor, TDepth>(this Bitmap bitmap)
            where TColor : struct, IColor
            where TDepth : struct
        {
            int width = bitmap.Width, height = bitmap.Height;
            bool indexed = bitmap.PixelFormat == PixelFormat.Format1bppIndexed || bitmap.PixelFormat == PixelFormat.Format8bppIndexed;
            var format = indexed ? bitmap.PixelFormat : PixelFormat.Format24bppRgb;
            using (var colour = new Image<Bgr, byte>(width, height))
            {
                var bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, format);
                try
                {
                    if (!indexed)
                    {
                        using (var source = Cv.Mat.FromPixelData(height, width, Cv.MatType.CV_8UC3, bits.Scan0, bits.Stride))
                            source.CopyTo(colour.CvMat);
                    }
                    else
                    {
                        var entries = bitmap.Palette.Entries;
                        for (int y = 0; y < height; y++)
                        {
                            byte* row = (byte*)bits.Scan0 + y * bits.Stride;
                            byte* target = (byte*)colour.CvMat.Ptr(y, 0);
                            for (int x = 0; x < width; x++)
                            {
                                Color c = entries[format == PixelFormat.Format1bppIndexed ? (row[x >> 3] >> (7 - (x & 7))) & 1 : row[x]];
                                target[3 * x] = c.B;
                                target[3 * x + 1] = c.G;
                                target[3 * x + 2] = c.R;
                            }
                        }
                    }
                }
                finally
                {
                    bitmap.UnlockBits(bits);
                }
                return colour.Convert<TColor, TDepth>();
            }
        }
    }
}
