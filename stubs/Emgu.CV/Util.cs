// Replacement for Emgu CV over OpenCvSharp: the point vectors that contour search fills and reads.
namespace Emgu.CV.Util
{
    public class VectorOfPoint
    {
        internal OpenCvSharp.Point[] Points = new OpenCvSharp.Point[0];

        public int Size => Points.Length;
    }

    public class VectorOfVectorOfPoint
    {
        internal OpenCvSharp.Point[][] Contours = new OpenCvSharp.Point[0][];

        public int Size => Contours.Length;

        public VectorOfPoint this[int index] => new VectorOfPoint { Points = Contours[index] };
    }
}
