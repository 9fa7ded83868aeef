// Replacement for Emgu CV over OpenCvSharp: the CvInvoke functions this solution calls, handed on to Cv2.
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Cv = OpenCvSharp;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        /// <summary>
        /// Returns the threshold used, which Otsu computes from the image.
        /// </summary>
        public static double Threshold(CvArray src, CvArray dst, double threshold, double maxValue, ThresholdType thresholdType)
        {
            return Cv.Cv2.Threshold(src.CvMat, dst.CvMat, threshold, maxValue, (Cv.ThresholdTypes)thresholdType);
        }

        public static int CountNonZero(CvArray arr)
        {
            return Cv.Cv2.CountNonZero(arr.CvMat);
        }

        /// <summary>
        /// Fills contours; hierarchy is left as it is, since no caller reads it.
        /// </summary>
        public static void FindContours(CvArray image, VectorOfVectorOfPoint contours, CvArray hierarchy, RetrType mode, ChainApproxMethod method)
        {
            Cv.Cv2.FindContours(image.CvMat, out Cv.Point[][] found, out Cv.HierarchyIndex[] _, (Cv.RetrievalModes)mode, (Cv.ContourApproximationModes)method);
            contours.Contours = found;
        }

        public static double ContourArea(VectorOfPoint contour)
        {
            return Cv.Cv2.ContourArea(contour.Points);
        }

        public static double ArcLength(VectorOfPoint curve, bool isClosed)
        {
            return Cv.Cv2.ArcLength(curve.Points, isClosed);
        }

        public static void ApproxPolyDP(VectorOfPoint curve, VectorOfPoint approxCurve, double epsilon, bool closed)
        {
            approxCurve.Points = Cv.Cv2.ApproxPolyDP(curve.Points, epsilon, closed);
        }

        public static Rectangle BoundingRectangle(VectorOfPoint points)
        {
            var r = Cv.Cv2.BoundingRect(points.Points);
            return new Rectangle(r.X, r.Y, r.Width, r.Height);
        }

        public static bool IsContourConvex(VectorOfPoint contour)
        {
            return Cv.Cv2.IsContourConvex(contour.Points);
        }

        public static Mat GetStructuringElement(MorphShapes shape, Size ksize, Point anchor)
        {
            return new Mat(Cv.Cv2.GetStructuringElement((Cv.MorphShapes)shape, new Cv.Size(ksize.Width, ksize.Height), new Cv.Point(anchor.X, anchor.Y)));
        }

        /// <summary>
        /// A negative thickness fills the rectangle.
        /// </summary>
        public static void Rectangle(CvArray img, Rectangle rect, MCvScalar color, int thickness, LineType lineType)
        {
            Cv.Cv2.Rectangle(img.CvMat, new Cv.Rect(rect.X, rect.Y, rect.Width, rect.Height), color.ToScalar(), thickness, (Cv.LineTypes)lineType);
        }

        public static void Line(CvArray img, Point pt1, Point pt2, MCvScalar color, int thickness)
        {
            Cv.Cv2.Line(img.CvMat, new Cv.Point(pt1.X, pt1.Y), new Cv.Point(pt2.X, pt2.Y), color.ToScalar(), thickness);
        }

        public static void PutText(CvArray img, string text, Point org, FontFace fontFace, double fontScale, MCvScalar color, int thickness, LineType lineType, bool bottomLeftOrigin)
        {
            Cv.Cv2.PutText(img.CvMat, text, new Cv.Point(org.X, org.Y), (Cv.HersheyFonts)fontFace, fontScale, color.ToScalar(), thickness, (Cv.LineTypes)lineType, bottomLeftOrigin);
        }

        public static Size GetTextSize(string text, FontFace fontFace, double fontScale, int thickness, ref int baseLine)
        {
            var size = Cv.Cv2.GetTextSize(text, (Cv.HersheyFonts)fontFace, fontScale, thickness, out baseLine);
            return new Size(size.Width, size.Height);
        }

        public static void Rotate(CvArray src, CvArray dst, RotateFlags rotateCode)
        {
            Cv.Cv2.Rotate(src.CvMat, dst.CvMat, (Cv.RotateFlags)rotateCode);
        }

        public static void Pow(CvArray src, double power, CvArray dst)
        {
            Cv.Cv2.Pow(src.CvMat, power, dst.CvMat);
        }
    }
}
