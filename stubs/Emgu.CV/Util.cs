// Replacement for Emgu CV over OpenCvSharp: the point vectors that contour search fills and reads.
namespace Emgu.CV.Util
{
    public class VectorOfPoint : System.IDisposable
    {
        internal OpenCvSharp.Point[] Points = new OpenCvSharp.Point[0];

        public int Size => Points.Length;

        public void Dispose()
        {
            Points = new OpenCvSharp.Point[0];
        }
    }

    public class VectorOfVectorOfPoint : System.IDisposable
    {
        internal OpenCvSharp.Point[][] Contours = new OpenCvSharp.Point[0][];

        public int Size => Contours.Length;

        public void Dispose()
        {
            Contours = new OpenCvSharp.Point[0][];
        }

        public VectorOfPoint this[int index] => new VectorOfPoint { Points = Contours[index] };
    }
}
