// Replacement for Emgu CV over OpenCvSharp: the colour and geometry structures this solution uses.
using System.Drawing;

namespace Emgu.CV.Structure
{
    /// <summary>
    /// A pixel colour: Dimension channels, carried in the first values of MCvScalar.
    /// </summary>
    public interface IColor
    {
        int Dimension { get; }
        MCvScalar MCvScalar { get; set; }
    }

    public struct MCvScalar
    {
        public double V0;
        public double V1;
        public double V2;
        public double V3;

        public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }

        internal OpenCvSharp.Scalar ToScalar()
        {
            return new OpenCvSharp.Scalar(V0, V1, V2, V3);
        }

        internal static MCvScalar FromScalar(OpenCvSharp.Scalar s)
        {
            return new MCvScalar(s.Val0, s.Val1, s.Val2, s.Val3);
        }
    }

    public struct Bgr : IColor
    {
        public Bgr(double blue, double green, double red)
        {
            Blue = blue;
            Green = green;
            Red = red;
        }

        public double Blue { get; set; }
        public double Green { get; set; }
        public double Red { get; set; }

        public int Dimension => 3;

        public MCvScalar MCvScalar
        {
            get => new MCvScalar(Blue, Green, Red);
            set { Blue = value.V0; Green = value.V1; Red = value.V2; }
        }
    }

    public struct Gray : IColor
    {
        public Gray(double intensity)
        {
            Intensity = intensity;
        }

        public double Intensity { get; set; }

        public int Dimension => 1;

        public MCvScalar MCvScalar
        {
            get => new MCvScalar(Intensity);
            set { Intensity = value.V0; }
        }
    }

    public struct LineSegment2D
    {
        public LineSegment2D(Point p1, Point p2)
        {
            P1 = p1;
            P2 = p2;
        }

        public Point P1;
        public Point P2;
    }
}
